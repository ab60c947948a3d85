/*
 * Wraps OLE DB access for the base DbHelperITF helper. It supplies the OLE DB connection, data
 * adapter and parameter names that the base class asks for through overrides. It also adds DROP
 * and CREATE TABLE commands, whose SQL is built as plain text and run through the base class's
 * CreateCommand.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Data.Common;
using System.Data;

namespace TDSV2.Common.DBTransfer
{
    public class OleDbHelperITF : DbHelperITF
    {
        /// <summary>
        /// Uses "as", so it yields null rather than throwing when the shared connection is not an
        /// OLE DB one.
        /// </summary>
        internal OleDbConnection Conn
        {
            get
            {
                return _Conn as OleDbConnection;
            }

            set
            {
                _Conn = value;
            }
        }

        public OleDbHelperITF(string connStr)
            : base(connStr)
        {
            // Only this constructor sets the prefix to '@'; the ITFDbType constructor leaves it to
            // the base.
            _PrepareChar = '@';
        }

        public OleDbHelperITF(ITFDbType type)
            : base(type)
        {
        }

        protected override void DserpInit()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected override DbDataAdapter GetDataAdapter()
        {
            return new OleDbDataAdapter();
        }

        protected override DbConnection CreateConnection()
        {
            try
            {
                return new OleDbConnection(_ConnStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override string GetPrepareParaName(string columnName)
        {
            return PrepareChar + columnName;
        }

        public bool DropTable(DataTable table)
        {
            CheckTable(table);

            return DropTable(table.TableName);
        }

        /// <summary>
        /// 删除表
        /// </summary>
        /// <param name="tableName">表名</param>
        public bool DropTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("DataTable对象的表名不能为空");
            }
            // The name is appended unquoted, so it goes into the statement exactly as given.
            string sql = " drop table " + tableName;
            DbCommand cmd = CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
            // The result is true whenever this line is reached; a failing statement surfaces as an
            // exception from ExecuteNonQuery instead.
            return true;
        }
              

        public bool CreateTable(DataTable table)
        {
            CheckTable(table);

            StringBuilder sb = new StringBuilder("Create Table ");
            sb.Append(table.TableName);
            sb.AppendLine(" (");

            DataColumnCollection columns = table.Columns;
            DataColumn column = null;

            for (int i = 0; i < columns.Count; i++)
            {
                column = columns[i];

                // Each column is typed with the .NET type's short name, such as Int32 or String,
                // with no length, key or null rule. For columns Id (int) and Name (string) on
                // table T, the lines are "Create Table T (", "Id Int32", ", ", "Name String" and
                // ")".
                sb.AppendLine(column.ColumnName + " " + column.DataType.Name);

                // Skipping the last index keeps a separator from following the final column.
                if (i != columns.Count - 1)
                {
                    sb.AppendLine(", ");
                }
            }

            sb.AppendLine(")");

            DbCommand cmd = CreateCommand();
            cmd.CommandText = sb.ToString();
            cmd.CommandType = CommandType.Text;

            cmd.ExecuteNonQuery();

            return true;

        }

    }
}
