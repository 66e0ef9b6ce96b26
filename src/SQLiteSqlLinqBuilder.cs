/*
 * Adapts the generic LINQ-style SQL builder so that each abstract execution step raises an event
 * the owner attaches. Every override first checks its event for null. With no handler it returns
 * an empty result instead of running anything: false, an empty list or dictionary, a default
 * value, or a new DataSet. The builder never runs queries itself; the subscriber supplies the
 * execution, and the base class decides when each step is called.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privabex.DB.SqlBuilder.Linq;

namespace Privabex.DB.SQLite
{
    internal class SQLiteSqlLinqBuilder<Tmodel> : SqlLinqBuilder<Tmodel>
    {
        public delegate DataSet ExecuteDataSetEventHandler();
        public event ExecuteDataSetEventHandler OnExecuteDataSet;

        public delegate Boolean ExecuteEventHandler<Tmodel>();
        public event ExecuteEventHandler<Tmodel> OnExecute;
        protected override Boolean Execute()
        {
            // With no subscriber the step reports false rather than throwing.
            if (this.OnExecute == null) return false;
            return this.OnExecute();
        }

        public delegate List<Tmodel> ExecuteObjectEventHandler<Tmodel>();
        public event ExecuteObjectEventHandler<Tmodel> OnExecuteObject;
        protected override List<Tmodel> ExecuteObject()
        {
            if (this.OnExecuteObject == null) return new List<Tmodel>();
            return this.OnExecuteObject();
        }

        public delegate List<Dictionary<String, Object>> ExecuteDictionaryEventHandler<Tmodel>();
        public event ExecuteDictionaryEventHandler<Tmodel> OnExecuteDictionary;
        protected override List<Dictionary<String, Object>> ExecuteDictionary()
        {
            if (this.OnExecuteDictionary == null) return new List<Dictionary<String, Object>>();
            return this.OnExecuteDictionary();
        }

        public delegate Object ExecuteScalarEventHandler();
        public event ExecuteScalarEventHandler OnExecuteScalar;
        protected override Tsource ExecuteObjectScalar<Tsource>()
        {
            if (this.OnExecuteScalar == null) return default(Tsource);
            // The handler's object is converted, so a boxed long serves an int; a null result gives default.
            Object _r = this.OnExecuteScalar();
            // A null or DBNull.Value from the handler yields default(Tsource), such as 0 for int
            // and null for int?.
            if (_r == null || Convert.IsDBNull(_r)) return default(Tsource);
            // Nullable.GetUnderlyingType unwraps int? to int because Convert.ChangeType cannot
            // target a Nullable type. For example, a handler returning 5L with Tsource int?
            // converts to int 5, which then casts to int?.
            return (Tsource)Convert.ChangeType(_r, Nullable.GetUnderlyingType(typeof(Tsource)) ?? typeof(Tsource));
        }

        public delegate Tmodel ExecuteObjectRowEventHandler<Tmodel>();
        public event ExecuteObjectRowEventHandler<Tmodel> OnExecuteObjectRow;
        protected override Tmodel ExecuteObjectRow()
        {
            // For a reference-type model the default is null, so callers must expect null rather
            // than an empty object.
            if (this.OnExecuteObjectRow == null) return default(Tmodel);
            return this.OnExecuteObjectRow();
        }

        public delegate Dictionary<String, Object> ExecuteDictionaryRowEventHandler<Tmodel>();
        public event ExecuteDictionaryRowEventHandler<Tmodel> OnExecuteDictionaryRow;
        protected override Dictionary<String, Object> ExecuteDictionaryRow()
        {
            if (this.OnExecuteDictionaryRow == null) return new Dictionary<String, Object>();
            return this.OnExecuteDictionaryRow();
        }

        public delegate List<Tmodel> ExecutePageObjectEventHandler<Tmodel>(int pagenumber, int pagesize, out int maxitem);
        public event ExecutePageObjectEventHandler<Tmodel> OnExecutePageObject;
        protected override List<Tmodel> ExecutePageObject(int pagenumber, int pagesize, out int maxitem)
        {
            // An out parameter must be assigned on every path, so maxitem starts at 0 and stays 0
            // when no handler is attached.
            maxitem = 0;
            if (this.OnExecutePageObject == null) return new List<Tmodel>();
            // Page number and size pass through unchanged; the handler overwrites maxitem.
            return this.OnExecutePageObject(pagenumber, pagesize, out maxitem);
        }

        public delegate List<Dictionary<String, Object>> ExecutePageDictionaryEventHandler<Tmodel>(int pagenumber, int pagesize, out int maxitem);
        public event ExecutePageDictionaryEventHandler<Tmodel> OnExecutePageDictionary;
        protected override List<Dictionary<String, Object>> ExecutePageDictionary(int pagenumber, int pagesize, out int maxitem)
        {
            maxitem = 0;
            if (this.OnExecutePageDictionary == null) return new List<Dictionary<String, Object>>();
            return this.OnExecutePageDictionary(pagenumber, pagesize, out maxitem);
        }

        protected override DataSet ExecuteDataSet()
        {
            // OnExecuteDataSet is declared at the top of the class but follows the same
            // null-handler rule.
            if (this.OnExecuteDataSet == null) return new DataSet();
            return this.OnExecuteDataSet();
        }
    }
}
