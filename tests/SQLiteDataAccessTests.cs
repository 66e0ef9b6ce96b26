/*
 * Checks the SQLite data access layer, and the builder it inherits, by making the test class its
 * own DAO over Person. xUnit builds a new instance for every test, so each test gets a fresh
 * folder and database file seeded by the constructor. Dispose closes the connection and removes
 * the folder afterwards. Failing calls are checked through false or default results together with
 * IsSuccess and the error table, not through exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Privabex.DB.SQLite.Tests
{
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public DateTime? Born { get; set; }
    }

    public class Score
    {
        public int? Points { get; set; }
    }

    /// <summary>
    /// The test class is itself a caller's DAO: it derives from SQLiteDataAccess and works on a
    /// SQLite file in a temporary folder, seeded with three people.
    /// </summary>
    public class SQLiteDataAccessTests : SQLiteDataAccess<Person>, IDisposable
    {
        /// <summary>
        /// A random folder name keeps the files of different tests apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _file;

        public SQLiteDataAccessTests()
        {
            Directory.CreateDirectory(this._folder);
            this._file = Path.Combine(this._folder, "test.db");
            // A non-null result means the file connection opened; an empty path gives null, as the
            // first test checks.
            Assert.NotNull(CreateConnectionPathFile(this._file));
            ExecuteNonQueryText("CREATE TABLE Person (Id INTEGER, Name TEXT, Active BOOLEAN, Born DATETIME)");
            // In the seed, Id 1 is active with a birth date, Id 2 is inactive, and Id 3 is active;
            // Ids 2 and 3 have no date. The counts in the tests below follow from this.
            ExecuteNonQueryText("INSERT INTO Person VALUES (1, 'Ann', 1, '2000-01-02 03:04:05'), (2, 'Bob', 0, NULL), (3, 'Cid', 1, NULL)");
        }

        public void Dispose()
        {
            // The connection is closed first so the database file is not in use when the folder is
            // deleted.
            ConnectionClose();
            Directory.Delete(this._folder, true);
        }

        [Fact]
        public void ConnectsByPathOrConnectionStringAndCloses()
        {
            Assert.Null(CreateConnectionPathFile(""));
            // Closing resets CONNECTION to null, and a plain connection string then reaches the
            // same seeded file.
            ConnectionClose();
            Assert.Null(CONNECTION);
            Assert.NotNull(CreateConnection("Data Source=" + this._file));
            Assert.Equal(3, ExecuteScalarText<int>("SELECT COUNT(1) FROM Person"));
        }

        [Fact]
        public void PasswordFileOpensOnlyWithItsPassword()
        {
            string _secret = Path.Combine(this._folder, "secret.db");
            ConnectionClose();
            CreateConnectionPathFile(_secret, "right");
            // The file is created under one password. Reopening it with another makes the next
            // query fail without throwing, and the failure shows in IsSuccess and the first error
            // entry. The first password then opens it again, with the empty table intact.
            Assert.True(ExecuteNonQueryText("CREATE TABLE Note (Id INTEGER)"));
            ConnectionClose();
            CreateConnectionPathFile(_secret, "wrong");
            ExecuteScalarText<int>("SELECT COUNT(1) FROM Note");
            Assert.False(IsSuccess);
            Assert.Contains("not a database", GetErrorMessage()[0].ToString());
            ConnectionClose();
            CreateConnectionPathFile(_secret, "right");
            Assert.Equal(0, ExecuteScalarText<int>("SELECT COUNT(1) FROM Note"));
            Assert.True(IsSuccess);
        }

        [Fact]
        public void NonQueryTakesInputParameters()
        {
            SetupCommandText("UPDATE Person SET Name = @name, Born = @born WHERE Active = @active");
            CreateInputParameter("@name", "Zed");
            CreateInputParameter("@born", null);
            // @active = 1 matches Ids 1 and 3, so two rows change, and the null input writes SQL
            // NULL.
            CreateInputParameter("@active", 1);
            Assert.True(ExecuteNonQuery());
            Assert.True(IsSuccess);
            Assert.Equal(2, RowsAffected);
            Assert.Equal(2, ExecuteScalarText<int>("SELECT COUNT(1) FROM Person WHERE Name = 'Zed' AND Born IS NULL"));
            SetupCommandText("UPDATE Person SET Born = @born WHERE Id = 2");
            // The date parameter takes null as well as a DateTime; the second value is read back
            // through the Person mapping.
            AddInputDateParameter("@born", null);
            Assert.True(ExecuteNonQuery());
            SetupCommandText("UPDATE Person SET Born = @born WHERE Id = 3");
            AddInputDateParameter("@born", new DateTime(2024, 3, 4, 5, 6, 7));
            Assert.True(ExecuteNonQuery());
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), GetDataReaders("SELECT * FROM Person WHERE Id = 3")[0].Born);
        }

        [Fact]
        public void FailingStatementReturnsFalseWithItsMessage()
        {
            Assert.False(ExecuteNonQueryText("INSERT INTO Nowhere VALUES (1)"));
            Assert.False(IsSuccess);
            // The error text names the missing table and is stored under key 0.
            Assert.Contains("Nowhere", GetErrorMessage()[0].ToString());
        }

        [Fact]
        public void ScalarAndIsExist()
        {
            Assert.Equal("Bob", ExecuteScalarText<string>("SELECT Name FROM Person WHERE Id = 2"));
            Assert.True(isExist("Person", "Name = 'Cid'"));
            Assert.False(isExist("Person", "Name = 'Nobody'"));
        }

        [Fact]
        public void ReadsObjectsDictionariesRowDataSetAndFields()
        {
            // Rows map onto Person by column name: 1 and 0 become booleans, the text date becomes
            // a DateTime, and NULL becomes null.
            List<Person> _people = GetDataReaders("SELECT * FROM Person ORDER BY Id");
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, _people.ConvertAll(s => s.Name));
            Assert.True(_people[0].Active);
            Assert.False(_people[1].Active);
            Assert.Equal(new DateTime(2000, 1, 2, 3, 4, 5), _people[0].Born);
            Assert.Null(_people[1].Born);
            Assert.Equal("Bob", GetDataDictionarys("SELECT * FROM Person ORDER BY Id")[1]["Name"]);
            Assert.Equal(3, ExecuteRowText<Person>("SELECT * FROM Person WHERE Id = 3").Id);
            // A NULL column fills a nullable int property with null.
            Assert.Null(ExecuteRowText<Score>("SELECT NULL AS Points").Points);
            Assert.Equal(3, GetDataSet("SELECT * FROM Person").Tables[0].Rows.Count);
            Assert.True(ExecuteReaderText("SELECT * FROM Person WHERE Id = 1"));
            // The one matching row is read through typed getters by column name, and a second
            // ReaderRead reports no more rows.
            Assert.True(ReaderRead());
            Assert.Equal(1, GetDataReader<int>("Id"));
            Assert.Equal("Ann", GetDataReaderToString("Name"));
            Assert.Equal(new DateTime(2000, 1, 2, 3, 4, 5), GetDataReaderToDate("Born"));
            Assert.False(ReaderRead());
        }

        [Fact]
        public void PageReaderGivesTotalAndThatPage()
        {
            int _max;
            // With three rows at two a page, page 2 holds only the third row, while _max reports
            // the total of 3.
            Assert.True(ExecutePageReaderText("SELECT * FROM Person ORDER BY Id", 2, 2, out _max));
            Assert.Equal(3, _max);
            Assert.Equal(new[] { 3 }, GetDataReaders().ConvertAll(s => s.Id));
            SetupCommandText("SELECT * FROM Person WHERE Id > @min ORDER BY Id");
            CreateInputParameter("@min", 1);
            // With a prepared command, Ids 2 and 3 pass @min, so one row a page gives Id 3 on page
            // 2 and a total of 2.
            Assert.True(ExecutePageReader(2, 1, out _max));
            Assert.Equal(2, _max);
            Assert.Equal(new[] { 3 }, GetDataReaders().ConvertAll(s => s.Id));
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            BeginTransaction();
            ExecuteNonQueryText("INSERT INTO Person (Id) VALUES (4)");
            Commit();
            BeginTransaction();
            ExecuteNonQueryText("INSERT INTO Person (Id) VALUES (5)");
            Rollback();
            BeginTransaction();
            ExecuteNonQueryText("INSERT INTO Person (Id) VALUES (6)");
            Assert.True(ExecuteTransaction());
            BeginTransaction();
            ExecuteNonQueryText("INSERT INTO Person (Id) VALUES (7)");
            ExecuteNonQueryText("INSERT INTO Nowhere VALUES (1)");
            Assert.False(ExecuteTransaction());
            // Id 4 is committed, 5 is rolled back, and 6 is committed by ExecuteTransaction. The
            // failing statement makes ExecuteTransaction return false and drop 7, which leaves
            // 4,6.
            Assert.Equal("4,6", ExecuteScalarText<string>("SELECT group_concat(Id) FROM Person WHERE Id > 3"));
        }

        [Fact]
        public void StoredProcedureIsRefusedByTheProvider()
        {
            Assert.False(ExecuteNonQueryProcedure("AddPerson"));
            Assert.False(IsSuccess);
            // The call fails without throwing and leaves exactly one error entry.
            Assert.Single(GetErrorMessage());
        }

        [Fact]
        public void ConvertsDatesAndBooleans()
        {
            DateTime _day = new DateTime(2000, 1, 2);
            // The slashed form is read day before month, and the dashed, compact and timed forms
            // give the same day. Unparsable text gives null.
            Assert.Equal(_day, StringToDatetime("02/01/2000"));
            Assert.Equal(_day, StringToDatetime("2000-01-02"));
            Assert.Equal(_day, StringToDatetime("20000102"));
            Assert.Equal(_day.AddHours(13).AddMinutes(4), StringToDatetime("02/01/2000 13:04:00"));
            Assert.Null(StringToDatetime("not a date"));
            Assert.Equal(_day, ConvertValue("2000-01-02", typeof(DateTime)));
            // Y, 1 and true convert to true; N converts to false.
            Assert.Equal(new[] { true, true, true, false }, Array.ConvertAll(new[] { "Y", "1", "true", "N" }, s => (bool)ConvertValue(s, typeof(bool))));
        }

        [Fact]
        public void BuilderInsertsAndListsWhereWithCapturedValue()
        {
            // The apostrophe needs no escaping because the value travels as a parameter, not as
            // SQL text.
            string _name = "O'Neil";
            Assert.True(Insert(new Person { Id = 4, Name = _name, Active = true, Born = new DateTime(1990, 5, 6) }));
            List<Person> _found = Where(x => x.Name == _name).ToList();
            Assert.Single(_found);
            Assert.Equal(new DateTime(1990, 5, 6), _found[0].Born);
            // Chained Where calls are joined with AND, so Id > 1 and Active leaves the seeded Id 3
            // and the new Id 4.
            Assert.Equal(new[] { 3, 4 }, Where(x => x.Id > 1).Where(x => x.Active).ToList().ConvertAll(s => s.Id));
        }

        [Fact]
        public void BuilderPagesCountsAndReadsRows()
        {
            int _max;
            Assert.Equal(new[] { 3 }, Where(x => x.Id > 0).ToPageList(2, 2, out _max).ConvertAll(s => s.Id));
            Assert.Equal(3, _max);
            // The null comparison becomes Born IS NULL, which matches Ids 2 and 3.
            Assert.Equal(2, Where(x => x.Born == null).Count());
            Assert.Equal("Bob", Where(x => x.Id == 2).FirstOrDefault().Name);
            // The predicate becomes (NOT (Active) OR Id = @p0), which matches Ids 2 and 1.
            Assert.Equal(2, Where(x => !x.Active || x.Id == 1).ToDictionaryList().Count);
            Assert.Equal("Cid", Where(x => x.Id == 3).FirstDictionary()["Name"]);
            Assert.Equal(3, ToDataSet().Tables[0].Rows.Count);
        }

        [Fact]
        public void BuilderUpdatesAndDeletesWithWhere()
        {
            // Update writes every property, so the unset Born is stored as null; only Id 2
            // matches, so RowsAffected is 1.
            Assert.True(Where(x => x.Id == 2).Update(new Person { Id = 2, Name = "Bea", Active = true }));
            Assert.Equal(1, RowsAffected);
            Assert.True(Where(x => x.Id == 2).FirstOrDefault().Active);
            Assert.True(Where(x => x.Name == "Ann").Delete());
            Assert.Equal(new[] { "Bea", "Cid" }, ToList().ConvertAll(s => s.Name));
        }
    }
}
