/*
 * Declares, without bodies, what a database helper offers: DataTables read by table name or by SQL
 * text, DataTables inserted, updated, split or passed to MegerDataTableToDb, statements run, SQL
 * answered with a bool, procedures called with in and out parameter dictionaries, and connection
 * and transaction control.
 */
using System.Collections.Generic;
using System.Data;

namespace TDSV2.Common.DBTransfer
{
    /// <summary>
    /// 接口数据库操作
    /// </summary>
    public interface IDbHelperITF
    {
        string ConnStr { get; }
        char PrepareChar { get; }
        DataTable SelectDataByTableName(string tableName);
        DataTable SelectDataBySql(string sql, string tableName);
        bool InsertDataTableToDb(DataTable table);
        int UpdateDataTableToDb(DataTable table);
        bool MegerDataTableToDb(DataTable table);
        bool SplitDataTable(DataTable inTable, out DataTable existData, out DataTable notExistData);
        int ExecuteNonQuery(string sql);
        bool IsExistsDataInDb(string sql);
        bool CallProcedure(string procName, Dictionary<string, object> inParaList, ref Dictionary<string, object> outParaList);
        void Commit();
        void RollBack();
        void Open();
        void Close();
        void Begin();
    }
}
