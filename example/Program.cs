/*
 * Walks through the query builder on a SQLite table of books. BookDao opens the connection and
 * creates the table if it is missing. Main then clears the table, inserts three rows, and counts,
 * filters, pages, updates and deletes them. Every builder call clears its conditions once it has
 * run, so each chain begins with its own Where.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privabex.DB.SQLite.Example
{
    public class Book
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Year { get; set; }
    }

    /// <summary>
    /// A caller's DAO: it opens the connection named ConnectionString in App.config.
    /// </summary>
    public class BookDao : SQLiteDataAccess<Book>
    {
        public BookDao()
        {
            CreateConnection();
            ExecuteNonQueryText("CREATE TABLE IF NOT EXISTS Book (Id INTEGER, Title TEXT, Year INTEGER)");
        }
        public bool Run(string sql)
        {
            return ExecuteNonQueryText(sql);
        }
        public string LastError()
        {
            Hashtable _errors = GetErrorMessage();
            return _errors[_errors.Count - 1].ToString();
        }
        public void Close()
        {
            ConnectionClose();
        }
    }

    public class Program
    {
        public static void Main()
        {
            BookDao _dao = new BookDao();
            // Delete with no Where empties the whole table, so each run of the example starts from
            // zero rows.
            _dao.Delete();
            _dao.Insert(new Book { Id = 1, Title = "Dune", Year = 1965 });
            _dao.Insert(new Book { Id = 2, Title = "Solaris", Year = 1961 });
            _dao.Insert(new Book { Id = 3, Title = "Hyperion", Year = 1989 });
            Console.WriteLine("Inserted: " + _dao.Count());

            int _from = 1960;
            int _to = 1970;
            // The captured bounds are read here and sent as parameters, giving WHERE (Year >= @p0
            // AND Year < @p1), which the first two books match.
            foreach (Book _book in _dao.Where(x => x.Year >= _from && x.Year < _to).ToList())
            {
                Console.WriteLine("Sixties: " + _book.Title + " (" + _book.Year + ")");
            }

            int _max;
            List<Book> _page = _dao.ToPageList(2, 2, out _max);
            Console.WriteLine("Page 2 of 2 a page: " + string.Join(", ", _page.Select(s => s.Title)) + " of " + _max);

            // The Where constant takes @p0, so the SET values become @p1 to @p3. Update writes
            // every column, Id included.
            _dao.Where(x => x.Id == 2).Update(new Book { Id = 2, Title = "Solaris", Year = 1970 });
            Console.WriteLine("Updated: Solaris is now from " + _dao.Where(x => x.Id == 2).FirstOrDefault().Year);

            _dao.Where(x => x.Id == 3).Delete();
            Console.WriteLine("After delete: " + _dao.Count());

            // A failing statement returns false instead of throwing, and its message goes to the
            // error table.
            Console.WriteLine("Failing statement: " + _dao.Run("INSERT INTO Missing VALUES (1)") + ", " + _dao.LastError());
            _dao.Close();
        }
    }
}
