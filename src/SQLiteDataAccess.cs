/*
 * Wraps System.Data.SQLite behind one connection, an optional transaction, and stacks of commands
 * and data readers. Every Setup call pushes a command and points CurrentCommand at it. The
 * execute, scalar, row and DataSet methods run that top command and then dispose and pop it, while
 * the reader methods push a reader that ReaderRead pops, together with its command, once rows run
 * out. Failures inside execute methods are caught, appended to MessageError and reflected in
 * _CommandSuccess rather than thrown. The usual order is: open a connection, optionally begin a
 * transaction, set up a command, add parameters, execute, read until false, commit or roll back,
 * then close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.ComponentModel;
using System.Reflection;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using Privabex.DB.SqlBuilder.Linq;

namespace Privabex.DB.SQLite
{
    /// <summary>
    /// Generic over the entity type T that the base SQL builder produces. The overrides at the end
    /// feed the builder's generated SQL and parameters into the command and reader machinery here,
    /// and the protected members are the toolkit for derived data classes.
    /// </summary>
    public class SQLiteDataAccess<T> : SqlLinqBuilder<T>
    {
        /// <summary>
        /// Appends paging to any SELECT text. For example, "SELECT * FROM A" with 10 and 20 becomes
        /// "SELECT * FROM A LIMIT 10 OFFSET 20", so the take comes first and the skip second.
        /// </summary>
        private const string Template_Pageing = "{0} LIMIT {1} OFFSET {2}";
        /// <summary>
        /// Wraps a query as a subquery so its total row count can be read with a scalar call before
        /// paging.
        /// </summary>
        private const string Template_CountItem = "SELECT COUNT(1) FROM ( {0} )";
        /// <summary>
        /// Used when only a database file path is given; the path is substituted as the Data
        /// Source.
        /// </summary>
        private const string ConnectionStringFormat = "Data Source={0};Version=3;New=False;Compress=True;";
        /// <summary>
        /// Same as the plain format but with the password appended, chosen when a non-empty
        /// password is passed.
        /// </summary>
        private const string ConnectionStringFormatWhithPass = "Data Source={0};Version=3;New=False;Compress=True;Password={1};";

        #region "PRIVATE VARIABLE"
        /// <summary>
        /// Key looked up in the configuration connectionStrings section; the one-argument
        /// constructor replaces it.
        /// </summary>
        private string _connectionName = "ConnectionString";
        /// <summary>
        /// appSettings key read each time Timeout is read.
        /// </summary>
        private string _TimeoutName = "CommandTimeout";
        private int _commandTimeout;
        /// <summary>
        /// Seconds given to every new command when the timeout setting is absent or empty.
        /// </summary>
        private const int _DEFAULT_TIMEOUT = 3600;

        /// <summary>
        /// Cached connection text. Once it is non-empty, the configuration is no longer consulted.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// While true, every command built by the Setup methods is bound to _tran. Commit,
        /// Rollback, ExecuteTransaction and ConnectionClose set it back to false.
        /// </summary>
        private bool _transaction;
        /// <summary>
        /// Result flag of the latest execution. Each execute method resets it to false before
        /// running, so it only reflects the last call.
        /// </summary>
        private bool _CommandSuccess = true;
        /// <summary>
        /// Holds -1 until a non-query completes. It is also reset to -1 by the scalar methods.
        /// </summary>
        private int _RowsAffected = -1;
        private SQLiteConnection _conn;
        private SQLiteTransaction _tran;

        /// <summary>
        /// Command stack. The Setup methods append to it, and executes remove the entry at
        /// CurrentCommand, which always points at the last element, or -1 when the stack is empty.
        /// </summary>
        private List<SQLiteCommand> _command;
        private int CurrentCommand;

        /// <summary>
        /// Pairs an open reader with a 1-based row window that ReaderRead honours when IsPage is
        /// true. CurrentRecord counts rows already read.
        /// </summary>
        private class CustomReader
        {
            public CustomReader()
            {
                IsPage = false;
                CurrentRecord = 0;
                StartRecord = 0;
                StopRecord = 0;
            }
            public SQLiteDataReader Reader { get; set; }
            public bool IsPage { get; set; }
            public int CurrentRecord { get; set; }
            public int StartRecord { get; set; }
            public int StopRecord { get; set; }
        }
        /// <summary>
        /// Reader stack, with CurrentReader indexing the newest entry. The Get* reader helpers only
        /// return data when CurrentReader is the last index.
        /// </summary>
        private List<CustomReader> _Reader;
        private int CurrentReader;

        /// <summary>
        /// Set by ConnectionClose after disposing the connection, so the next ConnectionOpen builds
        /// a fresh SQLiteConnection instead of reusing the disposed one.
        /// </summary>
        private bool IsDispose = false;
        /// <summary>
        /// Error text keyed by the count at insertion time, so successive failures get keys 0, 1, 2
        /// and so on. It is never cleared here, so errors accumulate across calls.
        /// </summary>
        public Hashtable MessageError { get; set; } = new Hashtable();
        #endregion
        #region "PROPERTY"
        /// <summary>
        /// Command timeout in seconds. The getter reloads from configuration on every read and
        /// overwrites _commandTimeout, so a value passed to the setter is replaced the next time
        /// the property is read.
        /// </summary>
        protected int Timeout
        {
            get
            {
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings[this._TimeoutName]))
                {
                    this._commandTimeout = _DEFAULT_TIMEOUT;
                }
                else
                {
                    // int.Parse throws a FormatException for non-numeric text, and that exception
                    // surfaces from whichever Setup method reads Timeout.
                    this._commandTimeout = int.Parse(ConfigurationManager.AppSettings[this._TimeoutName]);
                }
                return this._commandTimeout;
            }
            set { this._commandTimeout = value; }
        }
        protected string ConnectionName
        {
            get { return this._connectionName; }
        }
        /// <summary>
        /// Lazily loads the configured connection string the first time it is read while the cache
        /// is empty. If the named entry is missing and nothing was set, the value stays null.
        /// </summary>
        protected string ConnectionString
        {
            get
            {
                if (ConfigurationManager.ConnectionStrings[this._connectionName] != null && string.IsNullOrEmpty(this._connectionString))
                {
                    this._connectionString = ConfigurationManager.ConnectionStrings[this._connectionName].ConnectionString;
                }
                return this._connectionString;
            }
            set { this._connectionString = value; }
        }
        /// <summary>
        /// Exposes the live connection. The setter skips reassignment when the same reference is
        /// passed.
        /// </summary>
        protected SQLiteConnection CONNECTION
        {
            get
            {
                return this._conn;
            }
            set
            {
                if (_conn == value) { return; }
                this._conn = value;
            }
        }
        /// <summary>
        /// Always the top of the command stack. Reading or writing it before any Setup call fails,
        /// because the list is null or the index is out of range.
        /// </summary>
        protected SQLiteCommand COMMAND
        {
            get
            {
                return _command[CurrentCommand];
            }
            set
            {
                if (_command[CurrentCommand] == value) { return; }
                _command[CurrentCommand] = value;
            }
        }
        /// <summary>
        /// Replacing the list swaps the whole stack but leaves CurrentCommand unchanged, so the
        /// index must still fit the new list.
        /// </summary>
        protected List<SQLiteCommand> COMMANDS
        {
            get
            {
                return _command;
            }
            set
            {
                if (_command == value) { return; }
                _command = value;
            }
        }
        protected SQLiteTransaction TRANSACTION
        {
            get { return _tran; }
        }
        /// <summary>
        /// The newest reader, valid only after a successful reader execution and before ReaderRead
        /// has exhausted it.
        /// </summary>
        protected SQLiteDataReader READER
        {
            get
            {
                return _Reader[CurrentReader].Reader;
            }
        }
        /// <summary>
        /// Builds a new list on each read, so adding or removing items in it does not change the
        /// internal stack.
        /// </summary>
        protected List<SQLiteDataReader> READERS
        {
            get
            {
                return _Reader.Select(s => s.Reader).ToList();
            }
        }
        protected bool IsSuccess
        {
            get { return _CommandSuccess; }
        }
        protected int RowsAffected
        {
            get { return _RowsAffected; }
        }
        #endregion
        #region "CLASS OPERATIONS"
        /// <summary>
        /// Uses the default configuration key for the connection string.
        /// </summary>
        public SQLiteDataAccess()
        {

        }
        /// <summary>
        /// Reads the connection string from the configuration entry with the given name instead of
        /// the default one.
        /// </summary>
        public SQLiteDataAccess(string connectionname)
        {
            _connectionName = connectionname;
        }
        #endregion
        #region "DATA OPERATIONS"
        /// <summary>
        /// Passes an empty string, so the cached or configured connection string is used unchanged.
        /// </summary>
        protected SQLiteConnection CreateConnection()
        {
            return CreateConnection(string.Empty);
        }
        /// <summary>
        /// A non-empty argument replaces the cached connection string before opening. The success
        /// flag is reset so an earlier failure does not leak into this session.
        /// </summary>
        protected SQLiteConnection CreateConnection(string connectstring)
        {
            _CommandSuccess = true;
            if (!string.IsNullOrEmpty(connectstring)) { ConnectionString = connectstring; }
            if (ConnectionOpen())
            {
                return _conn;
            }
            return null;
        }
        /// <summary>
        /// Returns null without touching any state when no path is given. Otherwise, for example,
        /// "data.db" becomes "Data Source=data.db;Version=3;New=False;Compress=True;" and the
        /// connection is opened.
        /// </summary>
        protected SQLiteConnection CreateConnectionPathFile(string pathfile, string password = "")
        {
            if (string.IsNullOrEmpty(pathfile)) { return null; }
            _CommandSuccess = true;
            if (string.IsNullOrEmpty(password))
            {
                ConnectionString = string.Format(ConnectionStringFormat, pathfile);
            }
            else
            {
                ConnectionString = string.Format(ConnectionStringFormatWhithPass, pathfile, password);
            }
            if (ConnectionOpen())
            {
                return _conn;
            }
            return null;
        }
        /// <summary>
        /// Reuses the existing connection unless it is missing or was disposed by ConnectionClose.
        /// It always returns true, so an open failure that also fails on retry surfaces as an
        /// exception rather than as false.
        /// </summary>
        protected bool ConnectionOpen()
        {
            try
            {
                if (this._conn == null || IsDispose)
                {
                    this._conn = new SQLiteConnection(this.ConnectionString);
                    IsDispose = false;
                }

                // Assigning the connection string only while the connection is closed lets a
                // string changed through ConnectionString or CreateConnectionPathFile take effect
                // on reuse.
                if (this._conn.State == System.Data.ConnectionState.Closed)
                {
                    this._conn.ConnectionString = this.ConnectionString;
                    this._conn.Open();
                }
            }
            catch (Exception)
            {
                // On any failure, the old connection object is dropped and a new one is opened
                // once. An exception from this retry is not caught here.
                this._conn = new SQLiteConnection(this.ConnectionString);
                IsDispose = false;
                if (this._conn.State == System.Data.ConnectionState.Closed)
                {
                    this._conn.Open();
                }
            }
            return true;
        }
        /// <summary>
        /// Tears down everything that hangs off the connection, newest first: readers, then
        /// commands, then the transaction. The transaction is disposed without an explicit commit.
        /// The method only acts while the connection is open, and any exception during teardown is
        /// swallowed.
        /// </summary>
        protected void ConnectionClose()
        {
            try
            {
                if (this._conn != null && this._conn.State == ConnectionState.Open)
                {
                    if (_Reader != null)
                    {
                        // Walking from the end keeps RemoveAt from shifting entries that have not
                        // been visited yet.
                        for (int i = (_Reader.Count - 1); i >= 0; i--)
                        {
                            if (!_Reader[i].Reader.IsClosed)
                            {
                                _Reader[i].Reader.Close();
                            }
                            _Reader[i].Reader.Dispose();
                            _Reader.RemoveAt(i);                            
                        }
                    }
                    if (_command != null)
                    {
                        for (int i = (_command.Count - 1); i >= 0; i--)
                        {
                            _command[i].Dispose();
                            _command.RemoveAt(i);
                        }
                    }
                    // Clearing both the transaction and the flag means commands created after
                    // reopening are not bound to a stale transaction.
                    if (_tran != null) { this._tran.Dispose(); this._tran = null; }
                    this._transaction = false;
                    this._conn.Close();
                    this._conn.Dispose();
                    IsDispose = true;
                    this._conn = null;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The flag is set even when no connection is open, but a transaction object is created
        /// only on an open connection. For that reason it must be called after CreateConnection and
        /// before the Setup calls that should join it.
        /// </summary>
        protected void BeginTransaction()
        {
            _transaction = true;
            if (this._conn != null && this._conn.State == ConnectionState.Open)
            {
                this._tran = this._conn.BeginTransaction();
            }
        }
        /// <summary>
        /// Pushes a stored-procedure command on the current connection, joining the transaction
        /// when one is active. Unlike SetupCommandText, it does not copy the builder's parameters,
        /// so they have to be added with the Create or Add parameter methods afterwards.
        /// </summary>
        protected void SetupCommandStoredProcedure(string _pStoredProcName)
        {
            if (_command == null) { _command = new List<SQLiteCommand>(); }
            if (_transaction)
            {
                _command.Add(new SQLiteCommand(_pStoredProcName, this._conn, this._tran));
            }
            else
            {
                _command.Add(new SQLiteCommand(_pStoredProcName, this._conn));
            }
            CurrentCommand = _command.Count - 1;
            _command[CurrentCommand].CommandTimeout = this.Timeout;
            _command[CurrentCommand].CommandType = CommandType.StoredProcedure;
            _command[CurrentCommand].Parameters.Clear();
        }
        /// <summary>
        /// Pushes a text command and preloads it with every key and value from the base builder's
        /// GetParameters, so generated SQL runs with its bound values. Parameters added afterwards
        /// go onto this same top command.
        /// </summary>
        protected void SetupCommandText(string _pCmdText)
        {
            if (_command == null) { _command = new List<SQLiteCommand>(); }
            if (_transaction)
            {
                _command.Add(new SQLiteCommand(_pCmdText, this._conn, this._tran));
            }
            else
            {
                _command.Add(new SQLiteCommand(_pCmdText, this._conn));
            }
            CurrentCommand = _command.Count - 1;
            _command[CurrentCommand].CommandTimeout = this.Timeout;
            _command[CurrentCommand].CommandType = CommandType.Text;
            _command[CurrentCommand].Parameters.Clear();
            foreach (KeyValuePair<string, object> _p in GetParameters()) { AddInputParameter(_p.Key, _p.Value); }
        }
        /// <summary>
        /// Runs the top command and pushes its reader, leaving the command on the stack. ReaderRead
        /// disposes both once the rows are exhausted, so the caller must loop until it returns
        /// false.
        /// </summary>
        protected bool ExecuteReader()
        {
            bool _status = false;
            try
            {
                _CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                _CommandSuccess = true;
                _status = true;
            }
            catch (Exception ex)
            {
                // Hashtable.Add throws on a duplicate key, but using the current Count as the key
                // gives each message a new slot.
                MessageError.Add(MessageError.Count, ex.Message);
                _CommandSuccess = false;
                _status = false;
            }
            return _status;
        }
        /// <summary>
        /// Turns the already prepared text command into one page. A count command is pushed with
        /// cloned parameters and popped by ExecuteScalar, which returns CurrentCommand to the
        /// original command. The original's text is then rewritten with LIMIT and OFFSET and run as
        /// a reader.
        /// </summary>
        protected bool ExecutePageReader(int pagenumber, int pagesize, out int maxitem)
        {
            if (_command[CurrentCommand].CommandType == CommandType.StoredProcedure)
            {
                throw new Exception("Methods only sql text");
            }
            string sql = _command[CurrentCommand].CommandText;
            SQLiteParameterCollection _params = _command[CurrentCommand].Parameters;
            SetupCommandText(string.Format(Template_CountItem, sql));
            // Clones are added so the original command keeps its own parameter objects for the
            // page query that follows.
            foreach (SQLiteParameter _p in _params) { _command[CurrentCommand].Parameters.Add(_p.Clone()); }
            // ExecuteScalar disposes and removes the count command, so CurrentCommand points back
            // at the original command. This holds only if the original was the top of the stack.
            maxitem = ExecuteScalar<int>();
            var offsert = (pagenumber - 1) * pagesize;
            var takeItems = pagesize;
            ////** calcutate fix take **//
            takeItems = ((((offsert + takeItems) > maxitem) ? (takeItems - ((offsert + takeItems) - maxitem)) : takeItems));
            _command[CurrentCommand].CommandText = string.Format(Template_Pageing, sql, takeItems, offsert);
            return ExecuteReader();
        }
        /// <summary>
        /// Setup happens inside the try, so a failure while building the command is also recorded
        /// in MessageError and returned as false.
        /// </summary>
        protected bool ExecuteReaderText(string sql)
        {
            bool _status = false;
            try
            {
                SetupCommandText(sql);
                _CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                _CommandSuccess = true;
                _status = true;
            }
            catch (Exception ex)
            {
                MessageError.Add(MessageError.Count, ex.Message);
                _CommandSuccess = false;
                _status = false;
            }
            return _status;
        }
        /// <summary>
        /// Runs the count and the page as two separate text commands. Each gets the builder's
        /// parameters through SetupCommandText, and the count command is gone before the page
        /// reader is opened.
        /// </summary>
        protected bool ExecutePageReaderText(string sql, int pagenumber, int pagesize, out int maxitem)
        {
            maxitem = ExecuteScalarText<int>(string.Format(Template_CountItem, sql));
            var offsert = (pagenumber - 1) * pagesize;
            var takeItems = pagesize;
            ////** calcutate fix take **//
            takeItems = ((((offsert + takeItems) > maxitem) ? (takeItems - ((offsert + takeItems) - maxitem)) : takeItems));
            return ExecuteReaderText(string.Format(Template_Pageing, sql, takeItems, offsert));
        }
        /// <summary>
        /// Stored-procedure counterpart of ExecuteReaderText. Parameters cannot be added between
        /// setup and execution here, so the procedure must need none beyond what the command gets
        /// by default.
        /// </summary>
        protected bool ExecuteReaderProcedure(string procedure)
        {
            bool _status = false;
            try
            {
                SetupCommandStoredProcedure(procedure);
                _CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                _CommandSuccess = true;
                _status = true;
            }
            catch (Exception ex)
            {
                MessageError.Add(MessageError.Count, ex.Message);
                _CommandSuccess = false;
                _status = false;
            }
            return _status;
        }
        /// <summary>
        /// Runs the top command and takes the provider's affected-row count. A count of zero or
        /// more counts as success.
        /// </summary>
        protected bool ExecuteNonQuery()
        {
            bool _status = false;
            try
            {
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                this._RowsAffected = _command[CurrentCommand].ExecuteNonQuery();
                if (this._RowsAffected > -1)
                {
                    this._CommandSuccess = true;
                    _status = true;
                }
                else
                {
                    this._CommandSuccess = false;
                    _status = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
                _status = false;
            }
            // Disposal and pop sit outside the try, so they run whether the command succeeded or
            // failed. CurrentCommand then falls back to the previous command, or to -1 when none
            // remain.
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _status;
        }
        /// <summary>
        /// Builds a text command from the given SQL, with the builder's parameters, and runs it as
        /// a non-query in one call.
        /// </summary>
        protected bool ExecuteNonQueryText(string sql)
        {
            bool _status = false;
            try
            {
                SetupCommandText(sql);
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                this._RowsAffected = _command[CurrentCommand].ExecuteNonQuery();
                if (this._RowsAffected > -1)
                {
                    this._CommandSuccess = true;
                    _status = true;
                }
                else
                {
                    this._CommandSuccess = false;
                    _status = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
                _status = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _status;
        }
        /// <summary>
        /// Stored-procedure form. As with other one-call procedure methods, no caller parameters
        /// can be added before it runs.
        /// </summary>
        protected bool ExecuteNonQueryProcedure(string Procedure)
        {
            bool _status = false;
            try
            {
                SetupCommandStoredProcedure(Procedure);
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                this._RowsAffected = _command[CurrentCommand].ExecuteNonQuery();
                if (this._RowsAffected > -1)
                {
                    this._CommandSuccess = true;
                    _status = true;
                }
                else
                {
                    this._CommandSuccess = false;
                    _status = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
                _status = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _status;
        }
        /// <summary>
        /// Ignores the provider's row count and instead reads the named output parameter after
        /// execution. If that parameter is still DBNull, its empty text cannot convert to int, so
        /// the call is recorded as a failure.
        /// </summary>
        protected bool ExecuteNonQuery(string RowEffName)
        {
            bool _status = false;
            try
            {
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                _command[CurrentCommand].ExecuteNonQuery();
                this._RowsAffected = GetOutputParameter<int>(RowEffName);
                if (this._RowsAffected > -1)
                {
                    this._CommandSuccess = true;
                    _status = true;
                }
                else
                {
                    this._CommandSuccess = false;
                    _status = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
                _status = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _status;
        }
        /// <summary>
        /// The output parameter name comes first and the SQL text second, the reverse of the
        /// single-argument overload's meaning.
        /// </summary>
        protected bool ExecuteNonQueryText(string RowEffName, string sql)
        {
            bool _status = false;
            try
            {
                SetupCommandText(sql);
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                _command[CurrentCommand].ExecuteNonQuery();
                this._RowsAffected = GetOutputParameter<int>(RowEffName);
                if (this._RowsAffected > -1)
                {
                    this._CommandSuccess = true;
                    _status = true;
                }
                else
                {
                    this._CommandSuccess = false;
                    _status = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
                _status = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _status;
        }
        /// <summary>
        /// Procedure variant that reads the affected-row figure from the named output parameter.
        /// </summary>
        protected bool ExecuteNonQueryProcedure(string RowEffName, string Procedure)
        {
            bool _status = false;
            try
            {
                SetupCommandStoredProcedure(Procedure);
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                _command[CurrentCommand].ExecuteNonQuery();
                this._RowsAffected = GetOutputParameter<int>(RowEffName);
                if (this._RowsAffected > -1)
                {
                    this._CommandSuccess = true;
                    _status = true;
                }
                else
                {
                    this._CommandSuccess = false;
                    _status = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
                _status = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _status;
        }
        /// <summary>
        /// Converts the first column of the first row with Convert.ChangeType. An empty result or
        /// NULL cannot convert to a value type, so the exception is recorded and default(T0) is
        /// returned, for example 0 for int.
        /// </summary>
        protected T0 ExecuteScalar<T0>()
        {
            T0 _num = default(T0);
            try
            {
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                _num = (T0)Convert.ChangeType(_command[CurrentCommand].ExecuteScalar(), typeof(T0));
                // For value types this test always passes once conversion succeeds; it only
                // differs for reference types.
                if (_num != null)
                {
                    this._CommandSuccess = true;
                }
                else
                {
                    this._CommandSuccess = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            // The command is popped even on failure, which is what ExecutePageReader relies on to
            // return to the original command.
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _num;
        }
        /// <summary>
        /// Text variant that also pre-binds the builder's parameters. ExecutePageReaderText and
        /// isExist use it for counting.
        /// </summary>
        protected T0 ExecuteScalarText<T0>(string sql)
        {
            T0 _num = default(T0);
            try
            {
                SetupCommandText(sql);
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                _num = (T0)Convert.ChangeType(_command[CurrentCommand].ExecuteScalar(), typeof(T0));
                if (_num != null)
                {
                    this._CommandSuccess = true;
                }
                else
                {
                    this._CommandSuccess = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _num;
        }
        /// <summary>
        /// Procedure variant of the scalar read, with no room for caller parameters between setup
        /// and execution.
        /// </summary>
        protected T0 ExecuteScalarProcedure<T0>(string Procedure)
        {
            T0 _num = default(T0);
            try
            {
                SetupCommandStoredProcedure(Procedure);
                this._RowsAffected = -1;
                this._CommandSuccess = false;
                _num = (T0)Convert.ChangeType(_command[CurrentCommand].ExecuteScalar(), typeof(T0));
                if (_num != null)
                {
                    this._CommandSuccess = true;
                }
                else
                {
                    this._CommandSuccess = false;
                }
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _num;
        }
        /// <summary>
        /// Creates T0 through its public parameterless constructor, outside the try, then fills it
        /// from the first row by matching column names to properties through initializeMe. With no
        /// rows, the untouched new instance is returned.
        /// </summary>
        protected T0 ExecuteRow<T0>()
        {
            T0 entity = Activator.CreateInstance<T0>();
            try
            {
                this._CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                this._CommandSuccess = true;
                // The result of Read is not used. HasRows in the following test decides whether
                // the row is mapped.
                _Reader[CurrentReader].Reader.Read();
                // Maps values only when the reader just pushed is still the last one in the list.
                if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
                {
                    for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                    {
                        entity = initializeMe<T0>(entity, _Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                    }
                }
                // The reader is closed and popped right after the single row, so the result-set
                // reader never stays open after this call.
                _Reader[CurrentReader].Reader.Close();
                _Reader[CurrentReader].Reader.Dispose();
                _Reader.RemoveAt(CurrentReader);
                CurrentReader = _Reader.Count - 1;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return entity;
        }
        /// <summary>
        /// Builds a text command with the builder's parameters and maps its first row into a new
        /// T0.
        /// </summary>
        protected T0 ExecuteRowText<T0>(string sql)
        {
            T0 entity = Activator.CreateInstance<T0>();
            try
            {
                SetupCommandText(sql);
                this._CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                this._CommandSuccess = true;
                _Reader[CurrentReader].Reader.Read();
                if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
                {
                    for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                    {
                        entity = initializeMe<T0>(entity, _Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                    }
                }
                _Reader[CurrentReader].Reader.Close();
                _Reader[CurrentReader].Reader.Dispose();
                _Reader.RemoveAt(CurrentReader);
                CurrentReader = _Reader.Count - 1;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return entity;
        }
        /// <summary>
        /// Procedure form of the single-row mapping.
        /// </summary>
        protected T0 ExecuteRowProcedure<T0>(string Procedure)
        {
            T0 entity = Activator.CreateInstance<T0>();
            try
            {
                SetupCommandStoredProcedure(Procedure);
                this._CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                this._CommandSuccess = true;
                _Reader[CurrentReader].Reader.Read();
                if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
                {
                    for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                    {
                        entity = initializeMe<T0>(entity, _Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                    }
                }
                _Reader[CurrentReader].Reader.Close();
                _Reader[CurrentReader].Reader.Dispose();
                _Reader.RemoveAt(CurrentReader);
                CurrentReader = _Reader.Count - 1;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return entity;
        }
        /// <summary>
        /// Returns the first row as column name to value, with DBNull kept as is. Duplicate column
        /// names make Dictionary.Add throw; the error is recorded and the dictionary returned holds
        /// only the columns read before the duplicate.
        /// </summary>
        protected Dictionary<string, object> ExecuteRowDictionary()
        {
            Dictionary<string, object> _r = new Dictionary<string, object>();
            try
            {
                this._CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                this._CommandSuccess = true;
                _Reader[CurrentReader].Reader.Read();
                if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
                {
                    for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                    {
                        _r.Add(_Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                    }
                }
                _Reader[CurrentReader].Reader.Close();
                _Reader[CurrentReader].Reader.Dispose();
                _Reader.RemoveAt(CurrentReader);
                CurrentReader = _Reader.Count - 1;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _r;
        }
        /// <summary>
        /// Text form that pre-binds the builder's parameters before reading the first row into a
        /// dictionary.
        /// </summary>
        protected Dictionary<string, object> ExecuteRowDictionaryText(string sql)
        {
            Dictionary<string, object> _r = new Dictionary<string, object>();
            try
            {
                SetupCommandText(sql);
                this._CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                this._CommandSuccess = true;
                _Reader[CurrentReader].Reader.Read();
                if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
                {
                    for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                    {
                        _r.Add(_Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                    }
                }
                _Reader[CurrentReader].Reader.Close();
                _Reader[CurrentReader].Reader.Dispose();
                _Reader.RemoveAt(CurrentReader);
                CurrentReader = _Reader.Count - 1;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _r;
        }
        /// <summary>
        /// Procedure form of the single-row dictionary read.
        /// </summary>
        protected Dictionary<string, object> ExecuteRowDictionaryProcedure(string Procedure)
        {
            Dictionary<string, object> _r = new Dictionary<string, object>();
            try
            {
                SetupCommandStoredProcedure(Procedure);
                this._CommandSuccess = false;
                if (_Reader == null) { _Reader = new List<CustomReader>(); }
                _Reader.Add(new CustomReader() { Reader = _command[CurrentCommand].ExecuteReader() });
                CurrentReader = _Reader.Count - 1;
                this._CommandSuccess = true;
                _Reader[CurrentReader].Reader.Read();
                if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
                {
                    for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                    {
                        _r.Add(_Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                    }
                }
                _Reader[CurrentReader].Reader.Close();
                _Reader[CurrentReader].Reader.Dispose();
                _Reader.RemoveAt(CurrentReader);
                CurrentReader = _Reader.Count - 1;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _r;
        }
        /// <summary>
        /// Commits when the last execution succeeded and rolls back otherwise, then returns that
        /// flag. Only the most recent call's result decides, so callers with several steps must
        /// check IsSuccess after each one.
        /// </summary>
        protected bool ExecuteTransaction()
        {
            _transaction = false;
            if (_CommandSuccess)
            {
                _tran.Commit();
            }
            else
            {
                _tran.Rollback();
            }
            return _CommandSuccess;
        }
        /// <summary>
        /// Commits unconditionally and stops binding new commands to the transaction. It needs
        /// BeginTransaction to have run on an open connection, or _tran is null.
        /// </summary>
        protected void Commit()
        {
            this._transaction = false;
            _tran.Commit();
        }
        /// <summary>
        /// Rolls back regardless of earlier results and ends transaction binding for later
        /// commands.
        /// </summary>
        protected void Rollback()
        {
            this._transaction = false;
            _tran.Rollback();
        }
        #endregion
        #region "PRIVATE METHOD"
        /// <summary>
        /// Normalises values for untyped input parameters. Null and empty strings become DBNull,
        /// and a bool becomes the text "1" or "0", matching the String type that ParaAutoDbType
        /// gives bool.
        /// </summary>
        private object ParaCheckType(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            else if (value is string)
            {
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return DBNull.Value;
                }
                return value;
            }
            else if (value is bool)
            {
                if (((bool)value) == true)
                {
                    return "1";
                }
                return "0";
            }
            return value;
        }
        /// <summary>
        /// Typed variant. A bool becomes "1" or "0" for String, 1 or 0 for Decimal, and stays a
        /// bool for any other DbType. Null and empty strings still become DBNull.
        /// </summary>
        private object ParaCheckType(DbType _type, object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            else if (value is string)
            {
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return DBNull.Value;
                }
                return value;
            }
            else if (value is bool)
            {
                if (_type == DbType.String)
                {
                    if (((bool)value) == true)
                    {
                        return "1";
                    }
                    return "0";
                }
                else if (_type == DbType.Decimal)
                {
                    if (((bool)value) == true)
                    {
                        return 1;
                    }
                    return 0;
                }
                return value;
            }
            return value;
        }
        /// <summary>
        /// Maps only string, int, double, DateTime and bool. Anything else, including long, decimal
        /// and null values passed as typeof(object), becomes DbType.Object.
        /// </summary>
        private DbType ParaAutoDbType(Type type)
        {
            if (type == typeof(string))
            {
                return DbType.String;
            }
            else if (type == typeof(int))
            {
                return DbType.Int32;
            }
            else if (type == typeof(double))
            {
                return DbType.Double;
            }
            else if (type == typeof(DateTime))
            {
                return DbType.Date;
            }
            else if (type == typeof(bool))
            {
                return DbType.String;
            }
            return DbType.Object;
        }
        #endregion
        #region "OPERATIONS PARAMETER"
        /// <summary>
        /// A null value is typed as object and stored as DBNull, so the parameter gets
        /// DbType.Object.
        /// </summary>
        protected void CreateInputParameter(string _pObjName, object _pObjValue)
        {
            SQLiteParameter parameter = new SQLiteParameter();
            parameter.ParameterName = _pObjName;
            parameter.DbType = ParaAutoDbType(_pObjValue == null ? typeof(object) : _pObjValue.GetType());
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = ParaCheckType(_pObjValue);
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// The explicit DbType also steers how ParaCheckType converts bool values.
        /// </summary>
        protected void CreateInputParameter(string _pObjName, DbType _pDbType, object _pObjValue)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = ParaCheckType(_pDbType, _pObjValue);
            _command[CurrentCommand].Parameters.Add(parameter);

        }
        /// <summary>
        /// Same as the typed overload, with Size applied afterwards.
        /// </summary>
        protected void CreateInputParameter(string _pObjName, DbType _pDbType, object _pObjValue, int _pSize)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = ParaCheckType(_pDbType, _pObjValue);
            parameter.Size = _pSize;
            _command[CurrentCommand].Parameters.Add(parameter);

        }
        /// <summary>
        /// Output parameters start as DBNull. After execution, GetOutputParameter reads back what
        /// the command wrote.
        /// </summary>
        protected void CreateOutputParameter(string _pObjName, Type _pDbType)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, ParaAutoDbType(_pDbType));
            parameter.Direction = ParameterDirection.Output;
            parameter.Value = System.DBNull.Value;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Output parameter with an explicit DbType and no initial value.
        /// </summary>
        protected void CreateOutputParameter(string _pObjName, DbType _pDbType)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.Output;
            parameter.Value = System.DBNull.Value;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// A null initial value is stored as DBNull. Other values are kept without the
        /// ParaCheckType conversion that input parameters get.
        /// </summary>
        protected void CreateOutputParameter(string _pObjName, DbType _pDbType, object _pObjValue)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.Output;
            if (_pObjValue == null)
            {
                parameter.Value = System.DBNull.Value;
            }
            else
            {
                parameter.Value = _pObjValue;
            }
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Output parameter with an initial value and a size.
        /// </summary>
        protected void CreateOutputParameter(string _pObjName, DbType _pDbType, object _pObjValue, int _pSize)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.Output;
            if (_pObjValue == null)
            {
                parameter.Value = System.DBNull.Value;
            }
            else
            {
                parameter.Value = _pObjValue;
            }
            parameter.Size = _pSize;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Output parameter with a size but no initial value.
        /// </summary>
        protected void CreateOutputParameter(string _pObjName, DbType _pDbType, int _pSize)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.Output;
            parameter.Value = System.DBNull.Value;
            parameter.Size = _pSize;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Return-value parameters follow the same pattern as output ones: typed from a CLR Type
        /// and starting at DBNull.
        /// </summary>
        protected void CreateReturnParameter(string _pObjName, Type _pDbType)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, ParaAutoDbType(_pDbType));
            parameter.Direction = ParameterDirection.ReturnValue;
            parameter.Value = System.DBNull.Value;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        protected void CreateReturnParameter(string _pObjName, DbType _pDbType)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.ReturnValue;
            parameter.Value = System.DBNull.Value;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Return-value parameter whose initial value is kept unless null, which becomes DBNull.
        /// </summary>
        protected void CreateReturnParameter(string _pObjName, DbType _pDbType, object _pObjValue)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.ReturnValue;
            if (_pObjValue == null)
            {
                parameter.Value = System.DBNull.Value;
            }
            else
            {
                parameter.Value = _pObjValue;
            }
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        protected void CreateReturnParameter(string _pObjName, DbType _pDbType, object _pObjValue, int _pSize)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.ReturnValue;
            if (_pObjValue == null)
            {
                parameter.Value = System.DBNull.Value;
            }
            else
            {
                parameter.Value = _pObjValue;
            }
            parameter.Size = _pSize;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// InputOutput parameters built from a Type start as DBNull, so they carry no input value
        /// unless an overload with a value is used.
        /// </summary>
        protected void CreateInputOutputParameter(string _pObjName, Type _pDbType)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, ParaAutoDbType(_pDbType));
            parameter.Direction = ParameterDirection.InputOutput;
            parameter.Value = System.DBNull.Value;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        protected void CreateInputOutputParameter(string _pObjName, DbType _pDbType)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.InputOutput;
            parameter.Value = System.DBNull.Value;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Here the value is sent in as given, with null becoming DBNull, and can be read back
        /// after execution.
        /// </summary>
        protected void CreateInputOutputParameter(string _pObjName, DbType _pDbType, object _pObjValue)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.InputOutput;
            if (_pObjValue == null)
            {
                parameter.Value = System.DBNull.Value;
            }
            else
            {
                parameter.Value = _pObjValue;
            }
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        protected void CreateInputOutputParameter(string _pObjName, DbType _pDbType, object _pObjValue, int _pSize)
        {
            SQLiteParameter parameter = new SQLiteParameter(_pObjName, _pDbType);
            parameter.Direction = ParameterDirection.InputOutput;
            if (_pObjValue == null)
            {
                parameter.Value = System.DBNull.Value;
            }
            else
            {
                parameter.Value = _pObjValue;
            }
            parameter.Size = _pSize;
            _command[CurrentCommand].Parameters.Add(parameter);
        }
        /// <summary>
        /// Converts through the parameter's text form, so a stored long 5 becomes "5" and then int
        /// 5. A DBNull value turns into an empty string, which fails conversion for numeric types.
        /// </summary>
        protected T0 GetOutputParameter<T0>(string _pObjName)
        {
            return (T0)Convert.ChangeType(_command[CurrentCommand].Parameters[_pObjName].Value.ToString(), typeof(T0));
        }
        /// <summary>
        /// Returns the raw parameter value, including DBNull, without conversion.
        /// </summary>
        protected object GetOutputParameter(string _pObjName)
        {
            return _command[CurrentCommand].Parameters[_pObjName].Value;
        }
        #endregion
        #region "OPERATIONS DATAREADER"
        //** ADD Input **//
        protected void AddInputParameter(string _ParaName, object _Value)
        {
            // Lets the provider infer the type from the value. SetupCommandText uses it for every
            // parameter supplied by the builder.
            _command[CurrentCommand].Parameters.AddWithValue(_ParaName, _Value);
        }
        protected void AddInputDateParameter(string _ParaName, object _Value)
        {
            // Reformats any parsable value into sortable text. Parsing uses DateTime.Parse under
            // the current culture and throws on unparsable input, while null or blank input is
            // bound as an empty string rather than DBNull.
            string objValue = (_Value == null || string.IsNullOrEmpty(_Value.ToString()) ? string.Empty : DateTime.Parse(_Value.ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
            _command[CurrentCommand].Parameters.AddWithValue(_ParaName, objValue);
        }
        //** GET DATAREADER **//
        protected string GetDataReaderToString(string _ParaName)
        {
            // Reads the named column of the current row only while the newest reader is current
            // and has rows. DBNull yields an empty string.
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                return _Reader[CurrentReader].Reader[_ParaName].ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// DBNull gives null and strings go through StringToDatetime. Other values go through
        /// ConvertValue, where a double is treated as an OLE Automation date.
        /// </summary>
        protected DateTime? GetDataReaderToDate(string _ParaName)
        {
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                var objValue = _Reader[CurrentReader].Reader[_ParaName];
                if (Convert.IsDBNull(objValue)) { return null; }
                else if (objValue is string) { return StringToDatetime(objValue.ToString()); }
                return (DateTime?)ConvertValue(objValue, typeof(DateTime));
            }
            return null;
        }
        /// <summary>
        /// Converts the named column with ConvertValue and returns default(T0) for null or DBNull.
        /// The final cast unboxes, so T0 must match the converted type exactly.
        /// </summary>
        protected T0 GetDataReader<T0>(string _ParaName)
        {
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                var objValue = ConvertValue(_Reader[CurrentReader].Reader[_ParaName], typeof(T0));
                if (objValue == null || Convert.IsDBNull(objValue)) { return default(T0); }
                return (T0)objValue;
            }
            return default(T0);
        }
        /// <summary>
        /// Raw column value, or null when no row is available from the newest reader.
        /// </summary>
        protected object GetDataReader(string _ParaName)
        {
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                return _Reader[CurrentReader].Reader[_ParaName];
            }
            return null;
        }
        /// <summary>
        /// Maps every column of the current row onto a new T through initializeMe. Columns with no
        /// matching property are skipped.
        /// </summary>
        protected T GetDataReader()
        {
            T _r = Activator.CreateInstance<T>();
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                {
                    _r = initializeMe<T>(_r, _Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                }
            }
            return _r;
        }
        /// <summary>
        /// Call right after a successful reader execution. ReaderRead pops the reader and its
        /// command after the last row, so the stacks end as they were before the query.
        /// </summary>
        protected List<T> GetDataReaders()
        {
            List<T> _r = new List<T>();
            while (ReaderRead())
            {
                _r.Add(GetDataReader());
            }
            return _r;
        }
        /// <summary>
        /// Opens the reader from the given SQL with the builder's parameters, then drains it into a
        /// list.
        /// </summary>
        protected List<T> GetDataReaders(string sql)
        {
            ExecuteReaderText(sql);
            return GetDataReaders();
        }
        /// <summary>
        /// Same mapping as the T version but for any type with a public parameterless constructor.
        /// </summary>
        protected Ts GetDataReader<Ts>()
        {
            Ts _r = Activator.CreateInstance<Ts>();
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                {
                    _r = initializeMe<Ts>(_r, _Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                }
            }
            return _r;
        }
        /// <summary>
        /// Drains the current reader into Ts instances, one per row.
        /// </summary>
        protected List<Ts> GetDataReaders<Ts>()
        {
            List<Ts> _r = new List<Ts>();
            while (ReaderRead())
            {
                _r.Add(GetDataReader<Ts>());
            }
            return _r;
        }
        /// <summary>
        /// Runs the SQL text, then drains the resulting reader into Ts instances.
        /// </summary>
        protected List<Ts> GetDataReaders<Ts>(string sql)
        {
            ExecuteReaderText(sql);
            return GetDataReaders<Ts>();
        }
        /// <summary>
        /// One dictionary per current row, keyed by column name. Duplicate column names throw here,
        /// since no catch surrounds this method.
        /// </summary>
        protected Dictionary<string, object> GetDataDictionary()
        {
            Dictionary<string, object> _r = new Dictionary<string, object>();
            if ((_Reader.Count - 1) == CurrentReader && _Reader[CurrentReader].Reader.HasRows)
            {
                for (int i = 0; i < _Reader[CurrentReader].Reader.FieldCount; i++)
                {
                    _r.Add(_Reader[CurrentReader].Reader.GetName(i), _Reader[CurrentReader].Reader.GetValue(i));
                }
            }
            return _r;
        }
        /// <summary>
        /// Drains the current reader into a list of dictionaries, one per row.
        /// </summary>
        protected List<Dictionary<string, object>> GetDataDictionarys()
        {
            List<Dictionary<string, object>> _r = new List<Dictionary<string, object>>();
            while (ReaderRead())
            {
                _r.Add(GetDataDictionary());
            }
            return _r;
        }
        /// <summary>
        /// Runs the SQL text, then drains the resulting reader into dictionaries.
        /// </summary>
        protected List<Dictionary<string, object>> GetDataDictionarys(string sql)
        {
            ExecuteReaderText(sql);
            return GetDataDictionarys();
        }
        /// <summary>
        /// Fills a DataSet from the top command through a data adapter, one table per result set.
        /// The command is popped afterwards whether or not the fill succeeded.
        /// </summary>
        protected DataSet GetDataSet()
        {
            DataSet _ds = new DataSet();
            try
            {
                this._CommandSuccess = false;
                SQLiteDataAdapter _da = new SQLiteDataAdapter(_command[CurrentCommand]);
                _da.Fill(_ds);
                this._CommandSuccess = true;
            }
            catch (Exception ex)
            {
                this.MessageError.Add(this.MessageError.Count, ex.Message);
                this._CommandSuccess = false;
            }
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return _ds;
        }
        /// <summary>
        /// Sets up a text command with the builder's parameters and fills a DataSet from it.
        /// </summary>
        protected DataSet GetDataSet(string sql)
        {
            SetupCommandText(sql);
            return GetDataSet();
        }
        /// <summary>
        /// Advances the newest reader. In paged mode it skips rows until the 1-based StartRecord
        /// and stops past StopRecord. With a start of 3 and a stop of 4, the first call reads rows
        /// 1 to 3 and returns row 3, the second returns row 4, and the third reaches 5, which is
        /// past 4, and returns false.
        /// </summary>
        protected bool ReaderRead()
        {
            bool _status = false;
            if (_Reader[CurrentReader].IsPage)
            {
                _status = _Reader[CurrentReader].Reader.Read();
                _Reader[CurrentReader].CurrentRecord += 1;
                while (_Reader[CurrentReader].CurrentRecord < _Reader[CurrentReader].StartRecord && _status != false)
                {
                    _status = _Reader[CurrentReader].Reader.Read();
                    _Reader[CurrentReader].CurrentRecord += 1;
                }
                if (_Reader[CurrentReader].CurrentRecord > _Reader[CurrentReader].StopRecord)
                {
                    _status = false;
                }
            }
            else
            {
                _status = _Reader[CurrentReader].Reader.Read();
                _Reader[CurrentReader].CurrentRecord += 1;
            }
            // On the last row, the reader and the command that produced it are disposed and popped
            // together. Stopping the loop early leaves both on their stacks until ConnectionClose.
            if (_status) { return true; }
            _Reader[CurrentReader].Reader.Close();
            _Reader[CurrentReader].Reader.Dispose();
            _Reader.RemoveAt(CurrentReader);
            CurrentReader = _Reader.Count - 1;
            _command[CurrentCommand].Dispose();
            _command.RemoveAt(CurrentCommand);
            CurrentCommand = _command.Count - 1;
            return false;
        }
        #endregion
        #region "SHARE OPERATIONS"
        /// <summary>
        /// Looks up a property by the exact column name first and then by its upper-cased form; for
        /// example, column "name" fills property "NAME". Nullable properties get null for DBNull,
        /// and other values are converted to the underlying type first. Other generic property
        /// types are left untouched.
        /// </summary>
        protected T0 initializeMe<T0>(T0 entity, String name, Object value)
        {
            PropertyInfo pi = entity.GetType().GetProperty(name);
            if (pi == null) { name = name.ToUpper(); }
            pi = entity.GetType().GetProperty(name);
            if (pi != null)
            {
                PropertyDescriptorCollection propertyCollection = TypeDescriptor.GetProperties(entity);
                PropertyDescriptor propDescriptor = propertyCollection.Find(name, false);
                if (pi.PropertyType.IsGenericType)
                {
                    Type _underlyingType = Nullable.GetUnderlyingType(pi.PropertyType);
                    if (_underlyingType != null)
                    {
                        value = Convert.IsDBNull(value) ? null : ConvertValue(value, _underlyingType);
                        TypeConverter typeConverter = propDescriptor.Converter;
                        // The descriptor's TypeConverter is tried first; ConvertFrom receives a
                        // value already converted to the target type.
                        if (typeConverter != null && typeConverter.CanConvertFrom(_underlyingType))
                        {
                            object cvalue = typeConverter.ConvertFrom(value);
                            pi.SetValue(entity, cvalue, null);
                        }
                        else if (propDescriptor.PropertyType == _underlyingType)
                        {
                            value = ConvertValue(value, pi.PropertyType);
                            pi.SetValue(entity, value, null);
                        }
                        else
                        {
                            pi.SetValue(entity, null, null);
                        }
                    }
                }
                else
                {
                    TypeConverter typeConverter = propDescriptor.Converter;
                    if (typeConverter != null && typeConverter.CanConvertFrom(pi.PropertyType))
                    {
                        value = ConvertValue(value, pi.PropertyType);
                        object cvalue = typeConverter.ConvertFrom(value);
                        pi.SetValue(entity, cvalue, null);
                    }
                    else if (propDescriptor.PropertyType == pi.PropertyType)
                    {
                        value = ConvertValue(value, pi.PropertyType);
                        pi.SetValue(entity, value, null);
                    }
                    else
                    {
                        pi.SetValue(entity, null, null);
                    }
                }
            }
            return entity;
        }
        /// <summary>
        /// Normalises a raw column value before assignment. For bool, "T", "Y" and "1" match
        /// exactly and "TRUE" and "YES" ignore case, while any other text gives false and DBNull
        /// gives null.
        /// </summary>
        protected object ConvertValue(object value, Type type)
        {
            if (type == typeof(bool))
            {
                if (value is DBNull)
                {
                    return null;
                }
                if (value.ToString() == "T" || value.ToString() == "Y" || value.ToString() == "1" || value.ToString().ToUpper() == "TRUE" || value.ToString().ToUpper() == "YES")
                {
                    return Convert.ChangeType(true, type);
                }
                else
                {
                    return Convert.ChangeType(false, type);
                }
            }
            else if ((type.BaseType == typeof(System.Enum)))
            {
                // Enum.Parse accepts either a member name or a numeric string of the value.
                return Enum.Parse(type, value.ToString());
            }
            else if (type == typeof(int) || type == typeof(double) || type == typeof(float))
            {
                // Empty text, which includes DBNull's text, becomes 0. Other text is parsed by
                // Convert.ChangeType under the current culture.
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    return Convert.ChangeType(value.ToString(), type);
                }
                else
                {
                    return Convert.ChangeType("0", type);
                }
            }
            else if (type == typeof(DateTime))
            {
                // A double is read as an OLE Automation date, strings go through StringToDatetime,
                // and DBNull gives null. Any other value, such as a DateTime, passes through
                // unchanged.
                if (value is double)
                {
                    return DateTime.FromOADate(double.Parse(value.ToString()));
                }
                if (value is string)
                {
                    return StringToDatetime(value.ToString());
                }
                if (value is DBNull)
                {
                    return null;
                }
                return value;
            }
            // Any other type is converted from the value's text, so DBNull becomes an empty
            // string, which fails for types such as long or decimal.
            return Convert.ChangeType(value.ToString(), type);
        }
        /// <summary>
        /// The table and where texts are placed in the statement as they are. When no row matches,
        /// the scalar conversion fails, 0 is returned, and the result is false.
        /// </summary>
        protected bool isExist(string table, string where)
        {
            int _get = ExecuteScalarText<int>("SELECT 1 FROM " + table + " WHERE 1=1 AND " + where);
            if (_get > 0)
            {
                return true;
            }
            return false;
        }
        protected Hashtable GetErrorMessage()
        {
            // Returns the shared error table, or an empty one if it has been set to null.
            if (MessageError != null) { return MessageError; }
            return new Hashtable();
        }
        protected string ConvertDateCommand(string commandString)
        {
            string pattern = "[sS][mM][aA][lL][lL][dD][aA][tT][eE][tT][iI][mM][eE]\\([@][0-9a-zA-Z\\s]{1,}\\)";
            Regex reg = new Regex(pattern);
            foreach (Match match in reg.Matches(commandString))
            {
                var front = "^[sS][mM][aA][lL][lL][dD][aA][tT][eE][tT][iI][mM][eE]";
                Regex frontReg = new Regex(front);
                Match frontmatch = frontReg.Match(match.Value);
                var str = match.Value.Replace(frontmatch.Value, "");
                commandString = commandString.Replace(match.Value, str.Replace("(", "Convert(SmallDateTime, ").Replace(")", ", 103)"));
            }

            // This pass must run second. "SmallDateTime(@d)" contains "DateTime(@d)", while the
            // already rewritten text has a comma after the name and no longer matches.
            pattern = "[dD][aA][tT][eE][tT][iI][mM][eE]\\([@][0-9a-zA-Z\\s]{1,}\\)";
            reg = new Regex(pattern);
            foreach (Match match in reg.Matches(commandString))
            {
                var front = "^[dD][aA][tT][eE][tT][iI][mM][eE]";
                Regex frontReg = new Regex(front);
                Match frontmatch = frontReg.Match(match.Value);
                var str = match.Value.Replace(frontmatch.Value, "");
                commandString = commandString.Replace(match.Value, str.Replace("(", "Convert(DateTime, ").Replace(")", ", 103)"));
            }
            return commandString;
        }
        /// <summary>
        /// ReadBytes returns fewer bytes if the stream ends first. The BinaryReader is not
        /// disposed, so the caller's stream stays open.
        /// </summary>
        protected byte[] ToVarBinary(Stream BinaryStream, int StreamLength)
        {
            BinaryReader br = new BinaryReader(BinaryStream);
            return br.ReadBytes(StreamLength);
        }
        /// <summary>
        /// Requires exactly two-digit day and month and a four-digit year separated by slashes, and
        /// throws otherwise.
        /// </summary>
        protected DateTime ToDateTime(string DateString)
        {
            return DateTime.ParseExact(DateString, "dd/MM/yyyy", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Empty input gives an empty string. Output uses the current culture's short date pattern.
        /// </summary>
        protected string ToShortDateString(string DateString)
        {
            if (!string.IsNullOrEmpty(DateString))
            {
                return DateTime.ParseExact(DateString, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToShortDateString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Empty input yields DateTime.MinValue instead of throwing. Parsing uses the supplied
        /// format under the current culture.
        /// </summary>
        protected DateTime ToDateTime(string DateString, string DateFormat)
        {
            if (!string.IsNullOrEmpty(DateString))
            {
                return DateTime.ParseExact(DateString, DateFormat, CultureInfo.CurrentCulture);
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Parses with the given format and reformats as a current-culture short date; empty input
        /// gives an empty string.
        /// </summary>
        protected string ToShortDateString(string DateString, string DateFormat)
        {
            if (!string.IsNullOrEmpty(DateString))
            {
                return DateTime.ParseExact(DateString, DateFormat, CultureInfo.CurrentCulture).ToShortDateString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Virtual so derived classes can supply the database clock. It opens a connection for the
        /// query and disposes it afterwards, and if the scalar fails, the returned value is
        /// default(DateTime) rather than the local time.
        /// </summary>
        protected virtual DateTime nowDate()
        {
            DateTime _templatedate = DateTime.Now;
            using (CreateConnection())
            {
                _templatedate = ExecuteScalarText<DateTime>("SELECT SYSDATE FROM DUAL");
            }
            return _templatedate;
        }
        /// <summary>
        /// Accepts day-first or year-first dates with '/' or '-', or eight unseparated digits in
        /// year, month, day order, plus an optional HH:mm:ss time after a space. The parts are
        /// rebuilt as dd/MM/yyyy and parsed exactly, so single-digit days or months fail. Any
        /// failure returns null.
        /// </summary>
        protected DateTime? StringToDatetime(string strDate)
        {
            DateTime? _r = null;
            string _time = string.Empty;
            try
            {
                string _pattern = "dd/MM/yyyy";
                string _date;
                string _day;
                string _month;
                string _year;

                if (strDate.IndexOf(' ') > 0)
                {
                    _date = strDate.Split(' ')[0].Trim();
                    _time = strDate.Split(' ')[1].Trim();
                }
                else
                {
                    _date = strDate.Trim();
                }

                // When the third part has four characters it is taken as the year, which gives
                // day-month-year order. Otherwise the first part is the year.
                if (_date.IndexOf('/') > 0)
                {
                    if (_date.Split('/')[2].Length == 4)
                    {
                        _day = _date.Split('/')[0];
                        _month = _date.Split('/')[1];
                        _year = _date.Split('/')[2];
                    }
                    else
                    {
                        _year = _date.Split('/')[0];
                        _month = _date.Split('/')[1];
                        _day = _date.Split('/')[2];
                    }
                }
                else if (_date.IndexOf('-') > 0)
                {
                    if (_date.Split('-')[2].Length == 4)
                    {
                        _day = _date.Split('-')[0];
                        _month = _date.Split('-')[1];
                        _year = _date.Split('-')[2];
                    }
                    else
                    {
                        _year = _date.Split('-')[0];
                        _month = _date.Split('-')[1];
                        _day = _date.Split('-')[2];
                    }
                }
                else
                {
                    // Without separators, fixed positions are read, so the input needs at least
                    // eight characters or Substring throws and null is returned.
                    _year = _date.Substring(0, 4);
                    _month = _date.Substring(4, 2);
                    _day = _date.Substring(6, 2);
                }
                if (string.IsNullOrEmpty(_time))
                {
                    _r = DateTime.ParseExact(_day + "/" + _month + "/" + _year, _pattern, null);
                }
                else
                {
                    _r = DateTime.ParseExact(_day + "/" + _month + "/" + _year + " " + _time, _pattern + " HH:mm:ss", null);
                }
            }
            catch (Exception) { }
            return _r;
        }
        #endregion
        #region "ABSTRACT METHOD"
        /// <summary>
        /// Runs the builder's SQL as a non-query, with its parameters bound by SetupCommandText.
        /// </summary>
        protected override bool Execute()
        {
            return ExecuteNonQueryText(GetSql());
        }
        /// <summary>
        /// Runs the builder's SQL as a reader and maps every row to T until ReaderRead pops the
        /// reader and command.
        /// </summary>
        protected override List<T> ExecuteObject()
        {
            List<T> _r = new List<T>();
            ExecuteReaderText(GetSql());
            while (ReaderRead())
            {
                _r.Add(GetDataReader<T>());
            }
            return _r;
        }
        /// <summary>
        /// Pages the builder's SQL with a count query followed by a LIMIT and OFFSET reader, and
        /// maps each returned row to T.
        /// </summary>
        protected override List<T> ExecutePageObject(int pagenumber, int pagesize, out int maxitem)
        {
            List<T> _r = new List<T>();
            ExecutePageReaderText(GetSql(), pagenumber, pagesize, out maxitem);
            while (ReaderRead())
            {
                _r.Add(GetDataReader<T>());
            }
            return _r;
        }
        /// <summary>
        /// Maps only the first row of the builder's query into T.
        /// </summary>
        protected override T ExecuteObjectRow()
        {
            return ExecuteRowText<T>(GetSql());
        }
        /// <summary>
        /// Returns every row of the builder's query as column-to-value dictionaries.
        /// </summary>
        protected override List<Dictionary<string, object>> ExecuteDictionary()
        {
            List<Dictionary<string, object>> _r = new List<Dictionary<string, object>>();
            ExecuteReaderText(GetSql());
            while (ReaderRead())
            {
                _r.Add(GetDataDictionary());
            }
            return _r;
        }
        /// <summary>
        /// Paged form of the dictionary results, with the total row count returned through maxitem.
        /// </summary>
        protected override List<Dictionary<string, object>> ExecutePageDictionary(int pagenumber, int pagesize, out int maxitem)
        {
            List<Dictionary<string, object>> _r = new List<Dictionary<string, object>>();
            ExecutePageReaderText(GetSql(), pagenumber, pagesize, out maxitem);
            while (ReaderRead())
            {
                _r.Add(GetDataDictionary());
            }
            return _r;
        }
        /// <summary>
        /// First row of the builder's query as a dictionary, or an empty one when there are no
        /// rows.
        /// </summary>
        protected override Dictionary<string, object> ExecuteDictionaryRow()
        {
            return ExecuteRowDictionaryText(GetSql());
        }
        /// <summary>
        /// First column of the first row of the builder's query, converted to Tsource or its
        /// default on failure.
        /// </summary>
        protected override Tsource ExecuteObjectScalar<Tsource>()
        {
            return ExecuteScalarText<Tsource>(GetSql());
        }
        /// <summary>
        /// Fills a DataSet from the builder's SQL through a data adapter.
        /// </summary>
        protected override DataSet ExecuteDataSet()
        {
            return GetDataSet(GetSql());
        }
        #endregion
    }
}
