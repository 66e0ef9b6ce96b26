/*
 * Holds a flat set of string constants, each with a value that matches its own field name exactly,
 * grouped under comment headings for connection, transaction, command, parameter and paging
 * operations.
 */
namespace Privabex.DB.SQLite.Const
{
    /// <summary>
    /// The class has no access modifier, so it is internal and its constants are visible only
    /// inside this assembly; it holds no instance state and needs no construction.
    /// </summary>
    class MethodsName
    {
        //Connection
public const string CreateConnection = "CreateConnection";
        public const string ConnectionOpen = "ConnectionOpen";
        public const string ConnectionClose = "ConnectionClose";

        //Transaction
        public const string BeginTransaction = "BeginTransaction";
        public const string Commit = "Commit";
        public const string Rollback = "Rollback";
        /// <summary>
        /// When adding an entry, keep its value identical to its field name as every shown entry
        /// does; nameof on the field would yield the same text.
        /// </summary>
        public const string ExecuteTransaction = "ExecuteTransaction";

        //Command
        public const string SetupCommandStoredProcedure = "SetupCommandStoredProcedure";
        public const string SetupCommandText = "SetupCommandText";

        public const string ExecuteNonQuery = "ExecuteNonQuery";
        /// <summary>
        /// Each Text-suffixed entry is a separate constant with its own distinct value, not built
        /// from its base entry.
        /// </summary>
        public const string ExecuteNonQueryText = "ExecuteNonQueryText";

        public const string ExecuteReader = "ExecuteReader";
        public const string GetDataReader = "GetDataReader";
        public const string GetDataReaderToString = "GetDataReaderToString";
        public const string ExecuteReaderText = "ExecuteReaderText";

        public const string ExecuteReaderProcedure = "ExecuteReaderProcedure";
        public const string ReaderRead = "ReaderRead";
        public const string GetDataDictionary = "GetDataDictionary";

        public const string ExecuteRow = "ExecuteRow";
        public const string ExecuteRowText = "ExecuteRowText";
        public const string ExecuteRowDictionary = "ExecuteRowDictionary";
        public const string ExecuteRowDictionaryText = "ExecuteRowDictionaryText";

        public const string ExecuteScalar = "ExecuteScalar";
        public const string ExecuteScalarText = "ExecuteScalarText";

        //Parameter
        public const string CreateInputParameter = "CreateInputParameter";
        public const string CreateOutputParameter = "CreateOutputParameter";
        public const string CreateReturnParameter = "CreateReturnParameter";
        public const string CreateInputOutputParameter = "CreateInputOutputParameter";
        public const string GetReaderParameter = "GetReaderParameter";
        public const string GetOutputParameter = "GetOutputParameter";

        //Page
        public const string ExecutePageReader = "ExecutePageReader";
        public const string ExecutePageReaderText = "ExecutePageReaderText";

        /// <summary>
        /// These last two sit under the Page heading but follow the same name-equals-value pattern.
        /// </summary>
        public const string GetDataSet = "GetDataSet";
        public const string GetErrorMessage = "GetErrorMessage";
    }
}
