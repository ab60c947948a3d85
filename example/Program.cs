using System;
using System.Data;
using dormetro.tds.Common.Log;
using TDSV2.Common.DBTransfer;

namespace Example
{
    /// <summary>
    /// How a program uses the library: SQL Server settings from tds_interface.ini beside it, a
    /// DataTable written in a transaction and read back, and a log of what it did (Logs/).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            Log4netHelper log = Log4netHelper.Log(typeof(Program));

            DataTable orders = new DataTable("example_orders");
            orders.Columns.Add("id", typeof(int));
            orders.Columns.Add("item", typeof(string));
            orders.Columns.Add("amount", typeof(decimal));
            orders.Rows.Add(1, "茶叶", 25.50m);
            orders.Rows.Add(2, "Coffee", 12.00m);

            SqlDbHelperITF db = new SqlDbHelperITF(ITFDbType.HTSL);
            db.Open();
            try
            {
                // the SQL Server stand-in runs MariaDB's dialect
                db.ExecuteNonQuery("drop table if exists example_orders; create table example_orders (id int primary key, item varchar(50), amount decimal(10,2))");
                db.Begin();
                db.InsertDataTableToDb(orders);
                db.Commit();
                log.Info("inserted " + orders.Rows.Count + " rows into example_orders");

                DataTable read = db.SelectDataBySql("select id, item, amount from example_orders order by id", "example_orders");
                foreach (DataRow row in read.Rows)
                {
                    Console.WriteLine(row["id"] + "\t" + row["item"] + "\t" + row["amount"]);
                }
                log.Info("read " + read.Rows.Count + " rows from example_orders");
            }
            finally
            {
                db.Close();
            }
        }
    }
}
