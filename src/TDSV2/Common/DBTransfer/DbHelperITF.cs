/*
 * Wraps one ADO.NET connection and an optional transaction. It turns DataTables into parameterized
 * insert, update and count statements, and also runs plain SQL, queries and stored-procedure
 * calls. Subclasses supply the provider parts: the connection, the data adapter, the
 * parameter-name format and a startup hook. Every command is made from the shared _Conn and takes
 * the current _Tran, so Begin has to run before the commands that should join the transaction.
 * MegerDataTableToDb, SplitDataTable and the adapter-based selects work on a closed connection;
 * the other executing methods expect Open to have been called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using dormetro.tds.Common;
using System.Data.Common;

namespace TDSV2.Common.DBTransfer
{
    public abstract class DbHelperITF : IDbHelperITF
    {
        /// <summary>
        /// Connection string handed to CreateConnection; empty until a constructor or subclass sets
        /// it.
        /// </summary>
        protected string _ConnStr = "";
        /// <summary>
        /// Shared by every command this helper builds. It is null when no constructor created one,
        /// in which case Open throws and Begin does nothing.
        /// </summary>
        protected DbConnection _Conn = null;
        /// <summary>
        /// Current transaction, null until Begin.
        /// </summary>
        protected DbTransaction _Tran = null;
        /// <summary>
        /// Prefix for placeholders written into generated SQL, such as :Name. Subclasses may switch
        /// it, and it has to agree with what GetPrepareParaName returns for the values to reach the
        /// statement.
        /// </summary>
        protected char _PrepareChar = ':';
        /// <summary>
        /// Recorded by the type constructor, which also runs DserpInit when the type is Dserp.
        /// </summary>
        protected ITFDbType dbType;
        protected DbHelperITF()
        {
        }

        /// <summary>
        /// Calls the overridden CreateConnection from inside the base constructor, before any
        /// subclass constructor body runs. The override can therefore rely only on _ConnStr, which
        /// is assigned just before.
        /// </summary>
        protected DbHelperITF(string connStr)
        {
            this._ConnStr = connStr;
            this._Conn = this.CreateConnection();
        }

        /// <summary>
        /// Creates no connection itself: DserpInit runs here for Dserp, and derived constructors
        /// handle the other types.
        /// </summary>
        protected DbHelperITF(ITFDbType type)
        {
            dbType = type;
            if (type == ITFDbType.Dserp)
            {
                DserpInit();
            }
        }
        public string ConnStr
        {
            get
            {
                return _ConnStr;
            }
        }
        public char PrepareChar
        {
            get
            {
                return _PrepareChar;
            }
        }

        protected abstract void DserpInit();
        protected abstract DbDataAdapter GetDataAdapter();
        protected abstract DbConnection CreateConnection();
        /// <summary>
        /// Must return the name under which a column's parameter is stored and later looked up by
        /// the row loops, matching the placeholder written with _PrepareChar.
        /// </summary>
        protected abstract string GetPrepareParaName(string columnName);

        /// <summary>
        /// Picks up whatever _Tran is at this moment. A command created before Begin stays outside
        /// the transaction, and one created after Commit still points at the finished transaction.
        /// </summary>
        protected DbCommand CreateCommand()
        {
            DbCommand command = this._Conn.CreateCommand();
            command.Transaction = this._Tran;
            return command;
        }

        protected DbCommand CreateCommandSql(string sql)
        {
            DbCommand command = CreateCommand();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;
            return command;
        }

        protected DbCommand CreateCommandProc(string proName)
        {
            DbCommand command = CreateCommand();
            command.CommandText = proName;
            command.CommandType = CommandType.StoredProcedure;
            // CommandTimeout is in seconds, so stored procedures get 90 seconds while text
            // commands keep the provider default.
            command.CommandTimeout = 90;
            return command;
        }

        /// <summary>
        /// Runs before any row is written. Null or unnamed tables throw, so this version either
        /// returns true or throws. An override that returns false makes InsertDataTableToDb skip
        /// the insert and return false.
        /// </summary>
        protected virtual bool BeforeInsertDataTable(DataTable table)
        {
            bool success = true;
            if (table == null)
            {
                success = false;
                throw new Exception("DataTable对象不能为空！");
            }
            if (string.IsNullOrEmpty(table.TableName))
            {
                success = false;
                throw new Exception("DataTable名称不能为空");
            }
            return success;
        }

        /// <summary>
        /// Builds one insert statement and one parameter set for the whole table. For each row it
        /// then overwrites the parameter values, executes, and adds the affected-row count. An
        /// empty table returns 0 without executing anything. The connection must already be open.
        /// </summary>
        private int DoInsertDataTable(DataTable table)
        {
            int savedRecord = 0;
            DataColumnCollection columnList = table.Columns;
            string sql = this.CreateInsertSql(table.TableName, columnList);
            DbCommand command = this.CreateCommandSql(sql);
            this.CreateInsertSqlParaList(command, columnList);
            foreach (DataRow row in table.Rows)
            {
                foreach (DataColumn column in columnList)
                {
                    command.Parameters[this.GetPrepareParaName(column.ColumnName)].Value = row[column];
                }
                try
                {
                    savedRecord += command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The message lists the failing row's first column value, the SQL text and
                    // every parameter value in column order, for example " (1)(abc)".
                    string strPara = " ";
                    foreach (DbParameter para in command.Parameters)
                    {
                        strPara = strPara + "(" + para.Value + ")";
                    }
                    throw new Exception(row[0].ToString() + "所在的行执行语句失败，可能是字符超长" + command.CommandText + "值" + strPara);
                }
            }

            return savedRecord;
        }

        /// <summary>
        /// Hook after the insert with the summed count; its return value becomes the result of
        /// InsertDataTableToDb.
        /// </summary>
        protected virtual bool AfterInsertDataTable(int savedRecord, DataTable table)
        {
            return true;
        }

        /// <summary>
        /// Example: table T with columns A and B and prefix ':' gives "insert into T ( A,B )
        /// values  ( :A,:B ) ". Column names are written as they stand, with no quoting.
        /// </summary>
        private string CreateInsertSql(string tableName, DataColumnCollection columnList)
        {
            StringBuilder columnString = new StringBuilder();
            StringBuilder columnPreString = new StringBuilder();
            foreach (DataColumn column in columnList)
            {
                if (columnString.Length > 0)
                {
                    columnString.Append(",");
                    columnPreString.Append(",");
                }
                columnString.Append(column.ColumnName);
                columnPreString.Append(_PrepareChar).Append(column.ColumnName);
            }
            StringBuilder insertSql = new StringBuilder("insert into ");
            insertSql.Append(tableName);
            insertSql.Append(" ( ").Append(columnString).Append(" ) ");
            insertSql.Append(" values ");
            insertSql.Append(" ( ").Append(columnPreString).Append(" ) ");
            return insertSql.ToString();
        }

        private string CreateUpdateSql(string tableName, DataColumnCollection columnList, DataColumn[] primaryKey)
        {
            StringBuilder columnString = new StringBuilder();
            StringBuilder keyString = new StringBuilder();
            bool isKey = false;
            foreach (DataColumn column in columnList)
            {
                isKey = false;
                foreach (DataColumn key in primaryKey)
                {
                    if (key.ColumnName == column.ColumnName)
                    {
                        isKey = true;
                        break;
                    }
                }
                if (isKey)
                {
                    if (keyString.Length > 0)
                    {
                        keyString.Append(" AND ");
                    }
                    keyString.Append(column.ColumnName).Append(" = ").Append(this._PrepareChar).Append(column.ColumnName);
                }
                else
                {
                    if (columnString.Length > 0)
                    {
                        columnString.Append(",");
                    }
                    columnString.Append(column.ColumnName).Append(" = ").Append(_PrepareChar).Append(column.ColumnName);
                }
            }
            StringBuilder updateSql = new StringBuilder("update ");
            updateSql.Append(tableName);
            updateSql.Append(" set ").Append(columnString);
            updateSql.Append(" where ").Append(keyString);
            return updateSql.ToString();
        }

        /// <summary>
        /// Wraps any select as a derived table so that the single result is the row count.
        /// IsExistsDataInDb reads it with an int cast; overridable for providers that need other
        /// syntax.
        /// </summary>
        protected virtual string CreateCountSql(string selectSql)
        {
            return string.Format("select count(1) as countNum from ( {0} ) as temp_count_table ", selectSql);
        }

        /// <summary>
        /// Also used for update, since both generated statements name every column exactly once.
        /// Values stay unset here and are filled per row by the loops.
        /// </summary>
        private void CreateInsertSqlParaList(DbCommand command, DataColumnCollection columnList)
        {
            DbParameter para = null;
            foreach (DataColumn column in columnList)
            {
                para = command.CreateParameter();
                para.ParameterName = GetPrepareParaName(column.ColumnName);
                para.DbType = GetDbTypeByObjectType(column.DataType);
                command.Parameters.Add(para);
            }
        }

        /// <summary>
        /// Calls SetParameterValueByType before reading type and value, so the converted ones are
        /// bound. The caller's ITFDbParameter objects are changed in place, because para2 refers to
        /// the same object.
        /// </summary>
        protected void CreateSqlParaList(DbCommand command, ITFDbParameter[] parameterList)
        {
            ITFDbParameter para2 = null;
            DbParameter para = null;
            foreach (ITFDbParameter parameter in parameterList)
            {
                para2 = parameter;
                para = command.CreateParameter();
                this.SetParameterValueByType(ref para2);
                para.ParameterName = parameter.ParameterName;
                para.DbType = GetDbTypeByObjectType(parameter.ParameterType);
                para.Value = parameter.ParameterValue;
                command.Parameters.Add(para);
            }
        }
        /// <summary>
        /// 空值取类型默认值  bool类型转成字符串1或0
        /// </summary>
        /// <param name="parameter"></param>
        private void SetParameterValueByType(ref ITFDbParameter parameter)
        {
            // The DBNull check returns early, so a DBNull bool gets the default for bool instead
            // of being turned into "1" or "0".
            if (parameter.ParameterValue == System.DBNull.Value)
            {
                parameter.ParameterValue = GlobalClass.GetDefaultValue(parameter.ParameterType);
                return;
            }
            // Example: true becomes "1" and ParameterType becomes string, so CreateSqlParaList
            // binds it as DbType.String.
            if (parameter.ParameterType == typeof(bool))
            {
                parameter.ParameterType = typeof(string);
                if (Convert.ToBoolean(parameter.ParameterValue) == true)
                {
                    parameter.ParameterValue = "1";
                }
                else
                {
                    parameter.ParameterValue = "0";
                }
            }

        }
        /// <summary>
        /// Adds one parameter per dictionary entry, all with the same direction; a null dictionary
        /// adds nothing. DbType follows the runtime type of the value: an int maps to Int32, and a
        /// null entry maps to Object.
        /// </summary>
        protected void CreateProcParaList(DbCommand command, Dictionary<string, object> paraList, ParameterDirection paraType)
        {
            if (paraList != null)
            {
                DbParameter para = null;
                foreach (string paraname in paraList.Keys)
                {
                    para = command.CreateParameter();
                    para.ParameterName = paraname;
                    //初值为null的参数按DBNull传入
                    object value = paraList[paraname] ?? DBNull.Value;
                    para.DbType = GetDbTypeByObjectType(value.GetType());
                    para.Direction = paraType;
                    para.Value = value;
                    command.Parameters.Add(para);
                }
            }
        }

        /// <summary>
        /// Same two checks as BeforeInsertDataTable, used by the update and split paths.
        /// </summary>
        protected void CheckTable(DataTable table)
        {
            if (table == null)
            {
                throw new Exception("DataTable不能为空");
            }
            if (string.IsNullOrEmpty(table.TableName))
            {
                throw new Exception("DataTable" + "对象的表名不能为空");
            }
        }
        /// <summary>
        /// Update and split build their where clauses from the primary key, so a table without one
        /// is refused before any SQL is built.
        /// </summary>
        protected void CheckTablePrimaryKey(DataTable table)
        {
            CheckTable(table);
            if (table.PrimaryKey.Length == 0)
            {
                throw new Exception("DataTable" + "对象中的主键不能为空");
            }
        }
        /// <summary>
        /// Only exact decimal, string, DateTime and int get a specific DbType. Every other type
        /// becomes DbType.Object, for example long, bool, double or a nullable int.
        /// </summary>
        private DbType GetDbTypeByObjectType(Type objectType)
        {
            if (objectType == typeof(decimal))
            {
                return DbType.Decimal;
            }
            else if (objectType == typeof(string))
            {
                return DbType.String;
            }
            else if (objectType == typeof(DateTime))
            {
                return DbType.DateTime;
            }
            else if (objectType == typeof(int))
            {
                return DbType.Int32;
            }
            else
            {
                return DbType.Object;
            }
        }

        /// <summary>
        /// Selects every column. tableName is put into the SQL text as given and also names the
        /// returned DataTable.
        /// </summary>
        public DataTable SelectDataByTableName(string tableName)
        {
            string sql = " select * from " + tableName;
            return this.SelectDataBySql(sql, tableName);
        }

        /// <summary>
        /// DbDataAdapter.Fill opens and closes the connection itself when it is closed, so this
        /// needs no Open. The command still carries any current transaction.
        /// </summary>
        public DataTable SelectDataBySql(string sql, string tableName)
        {
            var command = CreateCommandSql(sql);
            DataTable dataTable = new DataTable(tableName);

            DbDataAdapter adapter = this.GetDataAdapter();

            adapter.SelectCommand = command;
            adapter.Fill(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Runs the Before hook, the insert, then the After hook. Database errors come out as
        /// exceptions, not as false.
        /// </summary>
        public bool InsertDataTableToDb(DataTable table)
        {
            bool success = true;
            int savedRecord = 0;
            success = this.BeforeInsertDataTable(table);
            if (success)
            {
                savedRecord = this.DoInsertDataTable(table);
                success = this.AfterInsertDataTable(savedRecord, table);
            }
            return success;
        }

        /// <summary>
        /// Same row loop as DoInsertDataTable but with the update statement. Rows whose key matches
        /// nothing add 0 to the count. Needs an open connection and a primary key on the table.
        /// </summary>
        public int UpdateDataTableToDb(DataTable table)
        {
            int savedRecord = 0;
            CheckTablePrimaryKey(table);
            DataColumnCollection columnList = table.Columns;
            DataColumn[] primaryKey = table.PrimaryKey;
            string sql = this.CreateUpdateSql(table.TableName, columnList, primaryKey);
            DbCommand command = this.CreateCommandSql(sql);
            this.CreateInsertSqlParaList(command, columnList);
            foreach (DataRow row in table.Rows)
            {
                foreach (DataColumn column in columnList)
                {
                    command.Parameters[this.GetPrepareParaName(column.ColumnName)].Value = row[column];
                }
                try
                {
                    savedRecord += command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    string strPara = " ";
                    foreach (DbParameter para in command.Parameters)
                    {
                        strPara = strPara + "(" + para.Value + ")";
                    }
                    throw new Exception(row[0].ToString() + "所在的行执行语句失败，可能是字符超长" + command.CommandText + "值" + strPara);
                }
            }
            return savedRecord;
        }

        /// <summary>
        /// Updates rows whose key already exists and inserts the rest. Always returns true:
        /// failures surface as exceptions, and the update and insert counts are dropped.
        /// </summary>
        public bool MegerDataTableToDb(DataTable table)
        {
            bool success = true;
            DataTable existData = new DataTable();
            DataTable notExistData = new DataTable();
            //调用方已打开连接（如在事务中）时沿用，不再打开和关闭
            bool closed = this._Conn.State == ConnectionState.Closed;
            // SplitDataTable runs while the connection may still be closed and opens and closes it
            // per row on its own. The open below covers only the update and the insert.
            this.SplitDataTable(table, out existData, out notExistData);
            if (closed)
            {
                this._Conn.Open();
            }
            try
            {
                this.UpdateDataTableToDb(existData);
                this.InsertDataTableToDb(notExistData);
            }
            finally
            {
                if (closed)
                {
                    this._Conn.Close();
                }
            }
            return success;
        }

        public bool SplitDataTable(DataTable inTable, out DataTable existData, out DataTable notExistData)
        {
            bool success = true;
            string selectSql = "select count(1) from " + inTable.TableName;
            int existRow = 0;
            // Read before anything opens the connection, so each row's query opens and closes it
            // only when the caller left it closed.
            bool closed = this._Conn.State == ConnectionState.Closed;
            this.CheckTablePrimaryKey(inTable);
            // Copy followed by Rows.Clear gives empty tables that keep the schema, name and
            // primary key of inTable, which the later update and insert depend on.
            existData = inTable.Copy();
            notExistData = inTable.Copy();
            existData.Rows.Clear();
            notExistData.Rows.Clear();
            StringBuilder whereString = new StringBuilder();
            foreach (DataColumn column in inTable.PrimaryKey)
            {
                if (whereString.Length == 0)
                {
                    whereString.Append(" where ");
                }
                else
                {
                    whereString.Append(" and ");
                }
                whereString.Append(column.ColumnName).Append(" = ").Append(this.PrepareChar).Append(column.ColumnName);
            }
            selectSql += whereString.ToString();
            DbCommand command = this.CreateCommandSql(selectSql);
            foreach (DataColumn column in inTable.PrimaryKey)
            {
                DbParameter keyPara = command.CreateParameter();
                keyPara.ParameterName = this.GetPrepareParaName(column.ColumnName);
                keyPara.DbType = GetDbTypeByObjectType(column.DataType);
                command.Parameters.Add(keyPara);
            }
            foreach (DataRow row in inTable.Rows)
            {
                foreach (DataColumn column in inTable.PrimaryKey)
                {
                    try
                    {
                        command.Parameters[this.GetPrepareParaName(column.ColumnName)].Value = row[column];
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.MessageBoxError(ex.ToString());
                    }
                }
                if (closed)
                {
                    this._Conn.Open();
                }
                try
                {
                    existRow = (int)command.ExecuteScalar();
                }
                finally
                {
                    if (closed)
                    {
                        this._Conn.Close();
                    }
                }
                if (existRow > 0)
                {
                    // ImportRow copies the row's values and row state into the target table.
                    existData.ImportRow(row);
                }
                else
                {
                    notExistData.ImportRow(row);
                }
            }
            return success;
        }

        /// <summary>
        /// Needs an open connection; returns the provider's affected-row count.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            DbCommand command = CreateCommandSql(sql);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// sql is wrapped by CreateCountSql, so any select works. Returns true when that select
        /// yields at least one row. Needs an open connection.
        /// </summary>
        public bool IsExistsDataInDb(string sql)
        {
            bool isExistsData = false;
            string selectSql = CreateCountSql(sql);
            DbCommand command = CreateCommandSql(selectSql);
            int num = (int)command.ExecuteScalar();
            isExistsData = (num > 0);
            return isExistsData;
        }

        /// <summary>
        /// outParaList must not be null, since its keys are read back after execution. Each key
        /// must equal the parameter name including any prefix, and its starting value sets the
        /// DbType. Always returns true; errors throw.
        /// </summary>
        public bool CallProcedure(string procName, Dictionary<string, object> inParaList, ref Dictionary<string, object> outParaList)
        {
            bool success = true;
            DbCommand command = CreateCommandProc(procName);
            CreateProcParaList(command, inParaList, ParameterDirection.Input);
            CreateProcParaList(command, outParaList, ParameterDirection.Output);
            command.ExecuteNonQuery();
            // Keys are copied to a list so the dictionary can be written during the loop.
            foreach (string paraname in new List<string>(outParaList.Keys))
            {
                outParaList[paraname] = command.Parameters[paraname].Value;
            }
            return success;
        }

        /// <summary>
        /// Requires Begin to have run.
        /// </summary>
        public void Commit()
        {
            this._Tran.Commit();
        }

        /// <summary>
        /// Does nothing when no transaction was started.
        /// </summary>
        public void RollBack()
        {
            if (this._Tran != null)
            {
                this._Tran.Rollback();
            }
        }

        public void Open()
        {
            if (this._Conn != null)
            {
                this._Conn.Open();
            }
            else
            {
                throw new Exception("数据库连接未初始化！请先调用函数");
            }
        }

        /// <summary>
        /// Disposes the transaction, then closes and disposes the connection; both fields keep
        /// their references.
        /// </summary>
        public void Close()
        {
            if (this._Tran != null)
            {
                this._Tran.Dispose();
            }
            if (this._Conn != null)
            {
                this._Conn.Close();
                this._Conn.Dispose();
            }
        }

        /// <summary>
        /// BeginTransaction needs an open connection, so Open comes first. Without a connection
        /// nothing happens.
        /// </summary>
        public void Begin()
        {
            if (this._Conn != null)
            {
                this._Tran = this._Conn.BeginTransaction();
            }
        }
    }
}
