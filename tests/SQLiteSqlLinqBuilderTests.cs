/*
 * Tests the SQLite builder subclass without a database. Its executors are events, so the tests
 * attach handlers that record the SQL and parameters and return fixed objects. With no handler
 * attached, each call returns a default: false, an empty list or dictionary, null, 0 or an empty
 * DataSet. The second test checks the exact SQL text and parameter order that Where produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace Privabex.DB.SQLite.Tests
{
    public class SQLiteSqlLinqBuilderTests
    {
        [Fact]
        public void EachCallFiresItsHandlerOrGivesTheDefault()
        {
            SQLiteSqlLinqBuilder<Person> _builder = new SQLiteSqlLinqBuilder<Person>();
            int _max;
            Assert.False(_builder.Insert(new Person()));
            Assert.Empty(_builder.ToList());
            Assert.Empty(_builder.ToPageList(1, 10, out _max));
            Assert.Equal(0, _max);
            Assert.Null(_builder.FirstOrDefault());
            Assert.Empty(_builder.ToDictionaryList());
            Assert.Empty(_builder.ToPageDictionaryList(1, 10, out _max));
            Assert.Empty(_builder.FirstDictionary());
            Assert.Equal(0, _builder.Count());
            Assert.Empty(_builder.ToDataSet().Tables);

            List<string> _sql = new List<string>();
            Person _person = new Person();
            List<Person> _people = new List<Person>();
            List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> _row = new Dictionary<string, object>();
            DataSet _ds = new DataSet();
            object _count = 5L;
            // Handlers read GetSql inside the call, because the builder clears it as soon as the
            // handler returns.
            _builder.OnExecute += () => { _sql.Add(_builder.GetSql()); return true; };
            _builder.OnExecuteObject += () => { _sql.Add(_builder.GetSql()); return _people; };
            // The page handler fills maxitem itself; 2 * 10 gives the 20 checked below.
            _builder.OnExecutePageObject += (int pagenumber, int pagesize, out int maxitem) => { maxitem = pagenumber * pagesize; return _people; };
            _builder.OnExecuteObjectRow += () => _person;
            _builder.OnExecuteDictionary += () => _rows;
            _builder.OnExecutePageDictionary += (int pagenumber, int pagesize, out int maxitem) => { maxitem = 7; return _rows; };
            _builder.OnExecuteDictionaryRow += () => _row;
            // The scalar handler returns an object, a long here, which Count turns into the int 5.
            // Once _count is null, Count gives 0.
            _builder.OnExecuteScalar += () => { _sql.Add(_builder.GetSql()); return _count; };
            _builder.OnExecuteDataSet += () => _ds;
            Assert.True(_builder.Where(x => x.Id == 1).Delete());
            Assert.Same(_people, _builder.ToList());
            Assert.Same(_people, _builder.ToPageList(2, 10, out _max));
            Assert.Equal(20, _max);
            Assert.Same(_person, _builder.FirstOrDefault());
            Assert.Same(_rows, _builder.ToDictionaryList());
            Assert.Same(_rows, _builder.ToPageDictionaryList(1, 10, out _max));
            Assert.Equal(7, _max);
            Assert.Same(_row, _builder.FirstDictionary());
            Assert.Equal(5, _builder.Count());
            Assert.Same(_ds, _builder.ToDataSet());
            // Only the three recording handlers add to _sql. The SELECT after Delete has no WHERE
            // because Delete cleared the condition.
            Assert.Equal(new[] { "DELETE FROM Person WHERE Id = @p0", "SELECT * FROM Person", "SELECT COUNT(1) FROM Person" }, _sql);
            _count = null;
            Assert.Equal(0, _builder.Count());
        }

        [Fact]
        public void WhereTranslatesOperatorsNullsAndValuesAsParameters()
        {
            SQLiteSqlLinqBuilder<Person> _builder = new SQLiteSqlLinqBuilder<Person>();
            Dictionary<string, object> _parameters = null;
            string _sql = null;
            // The parameters are copied because the builder empties its own dictionary right after
            // the handler returns.
            _builder.OnExecuteObject += () => { _sql = _builder.GetSql(); _parameters = new Dictionary<string, object>(_builder.GetParameters()); return null; };
            DateTime _from = new DateTime(2000, 1, 1);
            // Values are numbered in translation order: 1 and 5 from the first Where, then _from,
            // then "ab".Length evaluated to 2, then 3. The null checks add none.
            _builder.Where(x => (x.Id >= 1 && x.Id < 5) || !x.Active).Where(x => x.Name != null && x.Born == null && x.Born > _from && x.Id <= "ab".Length && x.Id != 3).ToList();
            Assert.Equal("SELECT * FROM Person WHERE ((Id >= @p0 AND Id < @p1) OR NOT (Active)) AND ((((Name IS NOT NULL AND Born IS NULL) AND Born > @p2) AND Id <= @p3) AND Id <> @p4)", _sql);
            Assert.Equal(new object[] { 1, 5, _from, 2, 3 }, _parameters.Values);
            // With no Where, this run shows the builder was cleared: plain SQL and no parameters.
            _builder.ToList();
            Assert.Equal("SELECT * FROM Person", _sql);
            Assert.Empty(_parameters);
            // The method call is refused inside Where itself, before any statement runs.
            Assert.Throws<NotSupportedException>(() => _builder.Where(x => x.Name.StartsWith("A")));
        }
    }
}
