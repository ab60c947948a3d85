/*
 * Exercises SqlDbHelperITF against a live database: connecting from a connection string or an INI
 * section, inserting, updating and merging DataTables, existence checks, parameterized inserts,
 * transactions and stored procedures. Run opens a helper, hands it to the test code and closes it
 * even when an assertion fails. Fresh drops and recreates a table so each test starts empty, and
 * People builds an in-memory table named and keyed like the database table. Names reads results
 * back through a new helper, so they show what the database kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TDSV2.Common.DBTransfer;
using Xunit;

namespace dormetro.tds.Tests
{
    /// <summary>
    /// SqlDbHelperITF against the SQL Server stand-in (stubs/SqlServer) over MariaDB, which
    /// ./build.sh test starts with database tds and user tds. SQL here is MariaDB's dialect.
    /// </summary>
    public class SqlDbHelperTests
    {
        /// <summary>
        /// SQLSERVER_PORT overrides the port, which is 1433 otherwise; host and port are joined
        /// with a comma, as SQL Server connection strings write them.
        /// </summary>
        private static readonly string Server = "127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
        /// <summary>
        /// The exact spacing matters: the INI test compares the connection string the helper builds
        /// against this same text.
        /// </summary>
        private static readonly string ConnStr = "server = " + Server + "; database = tds; User ID= tds;Password=tds;";

        private static void Run(Action<SqlDbHelperITF> work)
        {
            SqlDbHelperITF db = new SqlDbHelperITF(ConnStr);
            db.Open();
            try
            {
                work(db);
            }
            finally
            {
                db.Close();
            }
        }

        private static void Fresh(string table, string columns)
        {
            // One batch of two statements, so the table is recreated empty with the column types
            // each test needs.
            Run(db => db.ExecuteNonQuery("drop table if exists " + table + "; create table " + table + " (" + columns + ")"));
        }

        private static DataTable People(params object[][] rows)
        {
            DataTable table = new DataTable("people");
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("amount", typeof(decimal));
            table.Columns.Add("born", typeof(DateTime));
            table.PrimaryKey = new[] { table.Columns["id"] };
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        private static string[] Names(string sql)
        {
            string[] names = null;
            Run(db => names = db.SelectDataBySql(sql, "people").Rows.Cast<DataRow>().Select(r => r["name"].ToString()).ToArray());
            return names;
        }

        [Fact]
        public void ConnectsFromTheIniSectionAndTestsTheConnection()
        {
            // The helper built with ITFDbType.HTSL reads the htsldb section of tds_interface.ini
            // beside the executable; the file is removed again in finally.
            string ini = Path.Combine(Application.StartupPath, "tds_interface.ini");
            File.WriteAllText(ini, "[htsldb]\nServerName=" + Server + "\ndatabase=tds\nuid=tds\npwd=tds\n");
            try
            {
                SqlDbHelperITF db = new SqlDbHelperITF(ITFDbType.HTSL);
                Assert.Equal("server = " + Server + "; database = tds; User ID= tds;Password=tds;", db.ConnStr);
                Assert.True(db.ConnectTest());
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void ConnectTestShowsWhetherTheLoginSucceeded()
        {
            SqlDbHelperITF db = new SqlDbHelperITF();
            bool result = false;
            // ConnectTest with explicit settings shows a message box. Capture's second item is the
            // box's text, one code for success and another for a failed login, and the returned
            // flag must match.
            Assert.Equal("9268", MessageBoxes.Capture(() => result = db.ConnectTest(Server, "tds", "tds", "tds"))[1]);
            Assert.True(result);
            Assert.Equal("9269", MessageBoxes.Capture(() => result = db.ConnectTest(Server, "tds", "tds", "wrong"))[1]);
            Assert.False(result);
        }

        [Fact]
        public void InsertsSelectsAndUpdatesDataTables()
        {
            Fresh("people", "id int primary key, name varchar(20), amount decimal(10,2), born datetime");
            DateTime born = new DateTime(1990, 5, 6, 7, 8, 9);
            Run(db =>
            {
                // The second row's DBNull date must be stored as SQL NULL.
                Assert.True(db.InsertDataTableToDb(People(new object[] { 1, "张三", 12.5m, born }, new object[] { 2, "Li", -3m, DBNull.Value })));
                DataTable read = db.SelectDataByTableName("people");
                Assert.Equal("people", read.TableName);
                // ItemArray equality also checks the types read back: int, string, decimal and
                // DateTime, with the seconds of the date kept.
                Assert.Equal(new object[] { 1, "张三", 12.5m, born }, read.Select("id = 1")[0].ItemArray);
                Assert.Equal(DBNull.Value, read.Select("id = 2")[0]["born"]);

                // Only row 2 is in the table passed, and the update reports one affected row.
                Assert.Equal(1, db.UpdateDataTableToDb(People(new object[] { 2, "李四", 7.25m, born })));
                Assert.Equal(7.25m, db.SelectDataBySql("select amount from people where id = 2", "x").Rows[0][0]);
                Assert.Equal(2, db.ExecuteNonQuery("update people set amount = amount + 1"));
            });
            Assert.Equal(new[] { "张三", "李四" }, Names("select name from people order by id"));
        }

        [Fact]
        public void ARefusedRowFailsTheInsertWithItsStatement()
        {
            Fresh("people", "id int primary key, name varchar(3), amount decimal(10,2), born datetime");
            Exception ex = null;
            // varchar(3) cannot hold the name, so the insert fails; the message must begin with
            // the key value 5, a note that the text may be too long, and the failing insert
            // statement.
            Run(db => ex = Assert.Throws<Exception>(() => db.InsertDataTableToDb(People(new object[] { 5, "much too long", 1m, DateTime.Now }))));
            Assert.StartsWith("5所在的行执行语句失败，可能是字符超长insert into people", ex.Message);
        }

        [Fact]
        public void MergeUpdatesRowsWhoseKeyExistsAndInsertsTheOthers()
        {
            Fresh("people", "id int primary key, name varchar(20), amount decimal(10,2), born datetime");
            Run(db => db.InsertDataTableToDb(People(new object[] { 1, "old", 1m, DateTime.Today })));
            // This helper is never opened, yet the merge is expected to succeed and persist its
            // rows.
            SqlDbHelperITF closed = new SqlDbHelperITF(ConnStr);
            // Id 1 already exists and is updated; id 2 does not and is inserted.
            Assert.True(closed.MegerDataTableToDb(People(new object[] { 1, "updated", 2m, DateTime.Today }, new object[] { 2, "inserted", 3m, DateTime.Today })));
            Assert.Equal(new[] { "updated", "inserted" }, Names("select name from people order by id"));

            Run(db =>
            {
                db.Begin();
                // The same merge inside an open transaction: id 2 is updated and id 3 inserted,
                // and the commit makes both visible to the new helper in Names.
                Assert.True(db.MegerDataTableToDb(People(new object[] { 2, "in a transaction", 4m, DateTime.Today }, new object[] { 3, "third", 5m, DateTime.Today })));
                db.Commit();
            });
            Assert.Equal(new[] { "updated", "in a transaction", "third" }, Names("select name from people order by id"));
        }

        [Fact]
        public void ExistenceChecksWithAndWithoutParameters()
        {
            Fresh("people", "id int primary key, name varchar(20), amount decimal(10,2), born datetime");
            Run(db =>
            {
                db.InsertDataTableToDb(People(new object[] { 1, "a", 1m, DateTime.Today }));
                Assert.True(db.IsExistsDataInDb("select * from people where name = 'a'"));
                Assert.False(db.IsExistsDataInDb("select * from people where name = 'b'"));
                // count(1) always yields one row, so this check must read the count itself: 1
                // gives true here and 0 gives false below.
                Assert.True(db.IsExistsDataInDb("select count(1) from people where id = @id", new ITFDbParameter("@id", 1, typeof(int))));
                Assert.False(db.IsExistsDataInDb("select count(1) from people where id = @id and name = @name",
                    new List<ITFDbParameter> { new ITFDbParameter("@id", 1, typeof(int)), new ITFDbParameter("@name", "b", typeof(string)) }));
            });
        }

        [Fact]
        public void ParameterizedInsertSendsBoolsAsDigitsAndNullsAsTheTypesDefault()
        {
            // The columns cover a 64-bit id, a one-character text flag, int, text, double and
            // binary, to see how each parameter type is sent.
            Fresh("flags", "id bigint, flag varchar(1), qty int, note text, ratio double, data varbinary(8)");
            string longNote = new string('长', 6000);
            Run(db =>
            {
                Assert.Equal(1, db.ExecuteInsertSQL("insert into flags values (@id, @flag, @qty, @note, @ratio, @data)", new List<ITFDbParameter>
                {
                    new ITFDbParameter("@id", 9000000000L, typeof(long)),
                    new ITFDbParameter("@flag", true, typeof(bool)),
                    new ITFDbParameter("@qty", DBNull.Value, typeof(int)),
                    new ITFDbParameter("@note", DBNull.Value, typeof(string)),
                    new ITFDbParameter("@ratio", 0.5, typeof(double)),
                    new ITFDbParameter("@data", new byte[] { 1, 2 }, typeof(byte[]))
                }));
                // Only three columns are given here; the note is 6000 Chinese characters and must
                // come back whole.
                db.ExecuteInsertSQL("insert into flags (id, flag, note) values (@id, @flag, @note)", new[] { new ITFDbParameter("@id", 1L, typeof(long)), new ITFDbParameter("@flag", false, typeof(bool)), new ITFDbParameter("@note", longNote, typeof(string)) });
                DataTable read = db.SelectDataBySql("select * from flags order by id", "flags");
                // Ordered by id, the row with id 1 comes first: false became the digit 0, and the
                // columns left out of the insert read as NULL.
                Assert.Equal(new object[] { 1L, "0", DBNull.Value, longNote, DBNull.Value, DBNull.Value }, read.Rows[0].ItemArray);
                // Here true became 1, while the DBNull parameters came back as their type's
                // default, 0 for int and an empty string for text, not NULL.
                Assert.Equal(new object[] { 9000000000L, "1", 0, "", 0.5, new byte[] { 1, 2 } }, read.Rows[1].ItemArray);
            });
        }

        [Fact]
        public void RollBackLeavesNothingAndCommitKeepsIt()
        {
            Fresh("people", "id int primary key, name varchar(20), amount decimal(10,2), born datetime");
            Run(db =>
            {
                db.Begin();
                db.InsertDataTableToDb(People(new object[] { 1, "rolled back", 1m, DateTime.Today }));
                // RollBack discards row 1; Begin can then start a second transaction on the same
                // open helper.
                db.RollBack();
                db.Begin();
                db.InsertDataTableToDb(People(new object[] { 2, "committed", 1m, DateTime.Today }));
                db.Commit();
            });
            Assert.Equal(new[] { "committed" }, Names("select name from people"));
        }

        [Fact]
        public void ProceduresTakeInputsAndGiveOutputsReturnValuesAndResultSets()
        {
            Run(db =>
            {
                db.ExecuteNonQuery("drop procedure if exists double_it");
                // MariaDB syntax: the procedure doubles its input into the out parameter and also
                // returns a result set holding the input and the doubled value.
                db.ExecuteNonQuery("create procedure double_it(in p_in int, out p_out int) begin set p_out = p_in * 2; select p_in as v union all select p_out; end");
                Dictionary<string, object> inputs = new Dictionary<string, object> { { "@p_in", 21 } };
                Dictionary<string, object> outputs = new Dictionary<string, object> { { "@p_out", 0 } };

                // The cast calls the overload as declared on DbHelperITF, which gives only a
                // success flag and the outputs.
                Assert.True(((DbHelperITF)db).CallProcedure("double_it", inputs, ref outputs));
                Assert.Equal(42, outputs["@p_out"]);

                // Each output is reset before the next call so that the 42 read afterwards must
                // come from that call.
                outputs["@p_out"] = 0;
                int returnValue = -1;
                Assert.True(db.CallProcedure("double_it", inputs, ref outputs, out returnValue));
                Assert.Equal(42, outputs["@p_out"]);
                Assert.Equal(0, returnValue);

                outputs["@p_out"] = 0;
                DataSet result = db.CallProdedureDataSet("double_it", inputs, ref outputs, out returnValue);
                // Convert.ToInt32 makes the comparison independent of the integer type the server
                // uses for the union column.
                Assert.Equal(new object[] { 21, 42 }, result.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).Cast<object>().ToArray());
                Assert.Equal(42, outputs["@p_out"]);
                Assert.Equal(0, returnValue);

                outputs["@p_out"] = null;
                Assert.True(((DbHelperITF)db).CallProcedure("double_it", inputs, ref outputs));
                Assert.Equal(42, outputs["@p_out"]);
                // A null input reaches the procedure as SQL NULL, NULL * 2 is NULL, and the output
                // comes back as DBNull.
                Assert.True(((DbHelperITF)db).CallProcedure("double_it", new Dictionary<string, object> { { "@p_in", null } }, ref outputs));
                Assert.Equal(DBNull.Value, outputs["@p_out"]);
            });
        }
    }
}
