/*
 * Turns predicate lambdas and entity objects into one parameterized SQL statement at a time, then
 * hands it to the abstract executor for the wanted result. Where translates its predicate at once,
 * so condition text and parameter values build up across chained calls. Each action method then
 * composes the statement, stores it, calls the executor and clears everything. An executor must
 * therefore read GetSql and GetParameters during its own call, because both are empty again once
 * it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Privabex.DB.SqlBuilder.Linq
{
    /// <summary>
    /// Builds one SQL statement over the table named after T, whose columns are T's public
    /// properties, and runs it through the executor that a subclass gives for each kind of result.
    /// Values go into the statement as parameters @p0, @p1, ... read by GetParameters(). After each
    /// run the builder is cleared, so the next statement starts fresh.
    /// </summary>
    public abstract class SqlLinqBuilder<T>
    {
        #region "PRIVATE VARIABLE"
        private string _sql = string.Empty;
        private List<string> _where = new List<string>();
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();

        /// <summary>
        /// Tells whether a subtree mentions any lambda parameter. A subtree that does not is a
        /// plain value, evaluated locally and sent as a parameter; one that does must become SQL
        /// text.
        /// </summary>
        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; set; }
            protected override Expression VisitParameter(ParameterExpression node)
            {
                this.Found = true;
                return node;
            }
        }
        #endregion
        #region "PUBLIC METHOD"
        public string GetSql()
        {
            return this._sql;
        }
        /// <summary>
        /// Returns the live dictionary, which Clear empties after the run, so a caller that keeps
        /// it must copy it first.
        /// </summary>
        public Dictionary<string, object> GetParameters()
        {
            return this._parameters;
        }
        /// <summary>
        /// The predicate is translated right here, so captured variables are read at this call, not
        /// when the statement runs. An unsupported expression throws NotSupportedException from
        /// this call.
        /// </summary>
        public SqlLinqBuilder<T> Where(Expression<Func<T, bool>> predicate)
        {
            this._where.Add(Translate(predicate.Body));
            return this;
        }
        public List<T> ToList()
        {
            return Run(Select("*"), ExecuteObject);
        }
        public List<T> ToPageList(int pagenumber, int pagesize, out int maxitem)
        {
            // A lambda cannot use an out parameter, so paging stores the SQL and clears by hand
            // instead of going through Run.
            this._sql = Select("*");
            List<T> _r = ExecutePageObject(pagenumber, pagesize, out maxitem);
            Clear();
            return _r;
        }
        public T FirstOrDefault()
        {
            return Run(Select("*"), ExecuteObjectRow);
        }
        public List<Dictionary<string, object>> ToDictionaryList()
        {
            return Run(Select("*"), ExecuteDictionary);
        }
        public List<Dictionary<string, object>> ToPageDictionaryList(int pagenumber, int pagesize, out int maxitem)
        {
            this._sql = Select("*");
            List<Dictionary<string, object>> _r = ExecutePageDictionary(pagenumber, pagesize, out maxitem);
            Clear();
            return _r;
        }
        public Dictionary<string, object> FirstDictionary()
        {
            return Run(Select("*"), ExecuteDictionaryRow);
        }
        public int Count()
        {
            return Run(Select("COUNT(1)"), ExecuteObjectScalar<int>);
        }
        public DataSet ToDataSet()
        {
            return Run(Select("*"), ExecuteDataSet);
        }
        public bool Insert(T entity)
        {
            // Names and values come from the same property array, so they line up whatever order
            // reflection gives. For Book with no earlier Where this gives INSERT INTO Book (Id,
            // Title, Year) VALUES (@p0, @p1, @p2). Pending Where text is not used.
            PropertyInfo[] _columns = Columns();
            List<string> _values = _columns.Select(s => AddParameter(s.GetValue(entity, null))).ToList();
            return Run("INSERT INTO " + typeof(T).Name + " (" + string.Join(", ", _columns.Select(s => s.Name)) + ") VALUES (" + string.Join(", ", _values) + ")", Execute);
        }
        public bool Update(T entity)
        {
            // Every public property is written, so unset ones are stored as their defaults, and
            // with no Where every row changes. After Where(x => x.Id == 2) has taken @p0, Book's
            // values become @p1, @p2 and @p3.
            List<string> _sets = Columns().Select(s => s.Name + " = " + AddParameter(s.GetValue(entity, null))).ToList();
            return Run("UPDATE " + typeof(T).Name + " SET " + string.Join(", ", _sets) + WhereClause(), Execute);
        }
        public bool Delete()
        {
            // With no Where this removes every row of the table.
            return Run("DELETE FROM " + typeof(T).Name + WhereClause(), Execute);
        }
        #endregion
        #region "PRIVATE METHOD"
        private PropertyInfo[] Columns()
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }
        private string Select(string columns)
        {
            return "SELECT " + columns + " FROM " + typeof(T).Name + WhereClause();
        }
        private string WhereClause()
        {
            if (this._where.Count == 0) { return string.Empty; }
            return " WHERE " + string.Join(" AND ", this._where);
        }
        private TResult Run<TResult>(string sql, Func<TResult> executor)
        {
            // The SQL is stored before the executor runs because executors read it through GetSql;
            // Clear afterwards readies the builder for the next statement.
            this._sql = sql;
            TResult _r = executor();
            Clear();
            return _r;
        }
        private void Clear()
        {
            this._sql = string.Empty;
            this._where.Clear();
            this._parameters.Clear();
        }
        private string AddParameter(object value)
        {
            // The name comes from the current count, so a third value becomes @p2. A null value is
            // stored as null.
            string _name = "@p" + this._parameters.Count;
            this._parameters.Add(_name, value);
            return _name;
        }
        private static bool IsNull(Expression node)
        {
            // Strips Convert wrappers so that a null constant cast to the member's type still
            // counts as null.
            while (node.NodeType == ExpressionType.Convert) { node = ((UnaryExpression)node).Operand; }
            return node is ConstantExpression && ((ConstantExpression)node).Value == null;
        }
        private string Translate(Expression node)
        {
            ParameterFinder _finder = new ParameterFinder();
            _finder.Visit(node);
            // With no parameter inside, the subtree is compiled into a Func<object> and run. A
            // captured local, or "ab".Length, therefore becomes one parameter holding its value, 2
            // in the latter case.
            if (!_finder.Found)
            {
                return AddParameter(Expression.Lambda<Func<object>>(Expression.Convert(node, typeof(object))).Compile()());
            }
            switch (node.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    // Each AND or OR is parenthesized so nesting survives: (a && b) || !c becomes
                    // ((a AND b) OR NOT (c)).
                    return "(" + Compare((BinaryExpression)node, node.NodeType == ExpressionType.AndAlso ? " AND " : " OR ") + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    BinaryExpression _equal = (BinaryExpression)node;
                    // In SQL, = NULL never matches, so a comparison with null on either side
                    // becomes IS NULL or IS NOT NULL and adds no parameter.
                    if (IsNull(_equal.Right) || IsNull(_equal.Left))
                    {
                        return Translate(IsNull(_equal.Right) ? _equal.Left : _equal.Right) + (node.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL");
                    }
                    return Compare(_equal, node.NodeType == ExpressionType.Equal ? " = " : " <> ");
                case ExpressionType.LessThan:
                    return Compare((BinaryExpression)node, " < ");
                case ExpressionType.LessThanOrEqual:
                    return Compare((BinaryExpression)node, " <= ");
                case ExpressionType.GreaterThan:
                    return Compare((BinaryExpression)node, " > ");
                case ExpressionType.GreaterThanOrEqual:
                    return Compare((BinaryExpression)node, " >= ");
                case ExpressionType.Not:
                    // A bare boolean member translates to its column name alone, as in NOT
                    // (Active).
                    return "NOT (" + Translate(((UnaryExpression)node).Operand) + ")";
                case ExpressionType.Convert:
                    return Translate(((UnaryExpression)node).Operand);
                case ExpressionType.MemberAccess:
                    MemberExpression _member = (MemberExpression)node;
                    // Only a member taken straight from the lambda parameter maps to a column; a
                    // chain such as x.Name.Length falls through to the exception.
                    if (_member.Expression is ParameterExpression) { return _member.Member.Name; }
                    break;
            }
            // Method calls such as StartsWith, arithmetic and every other node type end here.
            throw new NotSupportedException("Expression not supported: " + node.NodeType + " " + node);
        }
        private string Compare(BinaryExpression node, string op)
        {
            // The left side is translated before the right, so parameters are numbered left to
            // right.
            return Translate(node.Left) + op + Translate(node.Right);
        }
        #endregion
        #region "ABSTRACT METHOD"
        protected abstract bool Execute();
        protected abstract List<T> ExecuteObject();
        protected abstract List<T> ExecutePageObject(int pagenumber, int pagesize, out int maxitem);
        protected abstract T ExecuteObjectRow();
        protected abstract List<Dictionary<string, object>> ExecuteDictionary();
        protected abstract List<Dictionary<string, object>> ExecutePageDictionary(int pagenumber, int pagesize, out int maxitem);
        protected abstract Dictionary<string, object> ExecuteDictionaryRow();
        protected abstract Tsource ExecuteObjectScalar<Tsource>();
        protected abstract DataSet ExecuteDataSet();
        #endregion
    }
}
