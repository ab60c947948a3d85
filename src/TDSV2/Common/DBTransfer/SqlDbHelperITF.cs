/*
 * Supplies the SQL Server parts for DbHelperITF: SqlConnection, SqlDataAdapter and parameter names
 * built as the prefix plus the column name. The type constructor reads server, database, user and
 * password from the chosen section of tds_interface.ini in the application start folder and builds
 * the connection from them. The string constructor takes a finished connection string instead. The
 * class also adds connection tests that report through message boxes, stored-procedure calls that
 * also return the procedure's return value, and parameterized execute and exists helpers over
 * ITFDbParameter.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;
using dormetro.tds.Common;
using System;
using System.Collections.Generic;

namespace TDSV2.Common.DBTransfer
{
    public sealed class SqlDbHelperITF : DbHelperITF
    {
        /// <summary>
        /// Leaves _ConnStr empty, _Conn null and the prefix ':'. ConnectTest with arguments can set
        /// up a connection later.
        /// </summary>
        public SqlDbHelperITF()
        {
        }

        /// <summary>
        /// The base constructor has already built the SqlConnection. The prefix becomes '@', as SQL
        /// Server parameter names use.
        /// </summary>
        public SqlDbHelperITF(string connStr)
            : base(connStr)
        {
            this._PrepareChar = '@';
        }
        /// <summary>
        /// Runs after the base constructor, whose Dserp hook is empty here. Types without a case,
        /// Dserp included, leave _Conn null and the prefix ':'.
        /// </summary>
        public SqlDbHelperITF(ITFDbType type)
            : base(type)
        {
            switch (type)
            {
                case ITFDbType.HTSL:
                    this.HTSLInit();
                    break;
                case ITFDbType.HTFFM:
                    this.HTFFMInit();
                    break;
                case ITFDbType.TYFFM:
                    this.TYFFMInit();
                    break;
                case ITFDbType.HQFFM:
                    this.HQFFMInit();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Replaces the helper's connection with one built from the arguments, opens it, and shows
        /// a success or error message. Close in the finally block runs on both paths, so the
        /// connection ends up closed and disposed. Returns true only when Open succeeded.
        /// </summary>
        public bool ConnectTest(string vServerName, string vDatabase, string vUser, string vPassword)
        {
            _ConnStr = string.Format("server = {0}; database = {1}; User ID= {2};Password={3};", vServerName, vDatabase, vUser, vPassword);
            _Conn = this.CreateConnection();
            try
            {
                this.Open();
                MessageBoxHelper.MessageBoxOK(9268);
                return true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.MessageBoxError(9269, ex.Message);
            }
            finally
            {
                Close();
            }
            return false;
        }
        /// <summary>
        /// Tests the existing connection and shows the connection string together with the
        /// exception text on error. The connection is closed and disposed on both paths.
        /// </summary>
        public bool ConnectTest()
        {
            try
            {
                this.Open();
                return true;
            }
            catch(Exception ex)
            {
                MessageBoxHelper.MessageBoxError(9273,_ConnStr+ex.Message);
            }
            finally
            {
                Close();
            }
            return false;
        }
        /// <summary>
        /// Dserp needs no setup for SQL Server.
        /// </summary>
        protected override void DserpInit()
        {

        }
        /// <summary>
        /// Reads the htsldb section. Any failure while reading the file or building the connection
        /// is shown as a warning and construction still completes, so _Conn can stay null and a
        /// later Open throws.
        /// </summary>
        private void HTSLInit()
        {
            string path = Application.StartupPath + "\\tds_interface.ini";
            try
            {
                string serverName = GlobalClass.GetStringFromini(path, "htsldb", "ServerName");
                string database = GlobalClass.GetStringFromini(path, "htsldb", "database");
                string uid = GlobalClass.GetStringFromini(path, "htsldb", "uid");
                string pwd = GlobalClass.GetStringFromini(path, "htsldb", "pwd");

                this._ConnStr = string.Format("server = {0}; database = {1}; User ID= {2};Password={3};", serverName, database, uid, pwd);
                this._Conn = this.CreateConnection();
                _PrepareChar = '@';
            }
            catch(Exception ex)
            {
                MessageBoxHelper.MessageBoxWarning(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as HTSLInit, reading the htffmdb section.
        /// </summary>
        private void HTFFMInit()
        {
            string path = Application.StartupPath + "\\tds_interface.ini";
            try
            {
                string serverName = GlobalClass.GetStringFromini(path, "htffmdb", "ServerName");
                string database = GlobalClass.GetStringFromini(path, "htffmdb", "database");
                string uid = GlobalClass.GetStringFromini(path, "htffmdb", "uid");
                string pwd = GlobalClass.GetStringFromini(path, "htffmdb", "pwd");

                this._ConnStr = string.Format("server = {0}; database = {1}; User ID= {2};Password={3};", serverName, database, uid, pwd);
                this._Conn = this.CreateConnection();
                _PrepareChar = '@';
            }
            catch (Exception ex)
            {
                MessageBoxHelper.MessageBoxWarning(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as HTSLInit, reading the tyffmdb section.
        /// </summary>
        private void TYFFMInit()
        {
            string path = Application.StartupPath + "\\tds_interface.ini";
            try
            {
                string serverName = GlobalClass.GetStringFromini(path, "tyffmdb", "ServerName");
                string database = GlobalClass.GetStringFromini(path, "tyffmdb", "database");
                string uid = GlobalClass.GetStringFromini(path, "tyffmdb", "uid");
                string pwd = GlobalClass.GetStringFromini(path, "tyffmdb", "pwd");

                this._ConnStr = string.Format("server = {0}; database = {1}; User ID= {2};Password={3};", serverName, database, uid, pwd);
                this._Conn = this.CreateConnection();
                _PrepareChar = '@';
            }
            catch (Exception ex)
            {
                MessageBoxHelper.MessageBoxWarning(ex.Message);
            }
        }

        /// <summary>
        /// Same steps as HTSLInit, reading the hqffmdb section.
        /// </summary>
        private void HQFFMInit()
        {
            string path = Application.StartupPath + "\\tds_interface.ini";
            try
            {
                string serverName = GlobalClass.GetStringFromini(path, "hqffmdb", "ServerName");
                string database = GlobalClass.GetStringFromini(path, "hqffmdb", "database");
                string uid = GlobalClass.GetStringFromini(path, "hqffmdb", "uid");
                string pwd = GlobalClass.GetStringFromini(path, "hqffmdb", "pwd");

                this._ConnStr = string.Format("server = {0}; database = {1}; User ID= {2};Password={3};", serverName, database, uid, pwd);
                this._Conn = this.CreateConnection();
                _PrepareChar = '@';
            }
            catch (Exception ex)
            {
                MessageBoxHelper.MessageBoxWarning(ex.Message);
            }
        }

        protected override DbDataAdapter GetDataAdapter()
        {
            return new SqlDataAdapter();
        }

        /// <summary>
        /// Only builds the SqlConnection from the current _ConnStr; it is not opened here.
        /// </summary>
        protected override DbConnection CreateConnection()
        {
            try
            {
                return new SqlConnection(_ConnStr);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        protected override string GetPrepareParaName(string columnName)
        {
            return this.PrepareChar + columnName;
        }
        /// <summary>
        /// Adds a ReturnValue parameter named prefix plus "return", typed Int32 because its seed is
        /// the int 0, next to the input and output lists. After execution the outputs are copied
        /// back and the return value is parsed from text. When it does not parse, returnValue stays
        /// 0. outParaList must not be null.
        /// </summary>
        public bool CallProcedure(string procName, Dictionary<string, object> inParaList, ref Dictionary<string, object> outParaList, out int returnValue)
        {
            bool success = true;
            returnValue = 0;
            Dictionary<string, object> returnPara = new Dictionary<string, object>();
            returnPara.Add(this._PrepareChar + "return", returnValue);
            DbCommand command = CreateCommandProc(procName);
            CreateProcParaList(command, inParaList, ParameterDirection.Input);
            CreateProcParaList(command, outParaList, ParameterDirection.Output);
            CreateProcParaList(command, returnPara, ParameterDirection.ReturnValue);
            command.ExecuteNonQuery();
            foreach (string paraname in new List<string>(outParaList.Keys))
            {
                outParaList[paraname] = command.Parameters[paraname].Value;
            }
            int.TryParse(command.Parameters[this._PrepareChar + "return"].Value.ToString(), out returnValue);
            return success;
        }
        /// <summary>
        /// Same parameter setup as CallProcedure, but SqlDataAdapter.Fill runs the procedure and
        /// loads every result set into the DataSet. Fill opens and closes the connection itself if
        /// it is closed. Output and return values are read after Fill, once its reader is done.
        /// </summary>
        public DataSet CallProdedureDataSet(string procName, Dictionary<string, object> inParaList, ref Dictionary<string, object> outParaList, out int returnValue)
        {
            DataSet ds = new DataSet();//返回数据集
            returnValue = 0;
            Dictionary<string, object> returnPara = new Dictionary<string, object>();
            returnPara.Add(this._PrepareChar + "return", returnValue);
            DbCommand command = CreateCommandProc(procName);
            CreateProcParaList(command, inParaList, ParameterDirection.Input);
            CreateProcParaList(command, outParaList, ParameterDirection.Output);
            CreateProcParaList(command, returnPara, ParameterDirection.ReturnValue);

            // The cast holds because CreateConnection makes a SqlConnection, whose commands are
            // SqlCommand objects.
            SqlDataAdapter da = new SqlDataAdapter((SqlCommand)command);

            da.Fill(ds);

            foreach (string paraname in new List<string>(outParaList.Keys))
            {
                outParaList[paraname] = command.Parameters[paraname].Value;
            }
            int.TryParse(command.Parameters[this._PrepareChar + "return"].Value.ToString(), out returnValue);
            return ds;
        }
        /// <summary>
        /// 执行带参数的SQL语句
        /// </summary>
        /// <param name="vInsertSQL">SQL语句</param>
        /// <param name="listValues">SQL语句的参数</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteInsertSQL(string vInsertSQL, List<ITFDbParameter> listValues)
        {
            return ExecuteInsertSQL(vInsertSQL, listValues.ToArray());
        }
        /// <summary>
        /// Runs any parameterized statement once, not only inserts. CreateSqlParaList converts bool
        /// and DBNull values first. Needs an open connection.
        /// </summary>
        public int ExecuteInsertSQL(string vInsertSQL, ITFDbParameter[] listValues)
        {
            int savedRecord = 0;
            DbCommand command = CreateCommandSql(vInsertSQL);
            this.CreateSqlParaList(command, listValues);
            savedRecord += command.ExecuteNonQuery();
            return savedRecord;
        }
        /// <summary>
        /// vSql must return an int in its first column, such as a count, since the scalar is cast
        /// to int. Returns true when that value is above zero.
        /// </summary>
        public bool IsExistsDataInDb(string vSql, ITFDbParameter[] listValues)
        {
            DbCommand command = CreateCommandSql(vSql);
            this.CreateSqlParaList(command, listValues);
            if ((int)command.ExecuteScalar() > 0)
            {
                return true;
            }
            return false;
        }
        public bool IsExistsDataInDb(string vSql, List<ITFDbParameter> listValues)
        {
            return IsExistsDataInDb(vSql, listValues.ToArray());
        }
        /// <summary>
        /// Single-parameter form of the check above, with the same int requirement.
        /// </summary>
        public bool IsExistsDataInDb(string vSql, ITFDbParameter parameter)
        {
            DbCommand command = CreateCommandSql(vSql);
            this.CreateSqlParaList(command, new ITFDbParameter[1]{parameter});
            if ((int)command.ExecuteScalar() > 0)
            {
                return true;
            }
            return false;
        }

    }
}
