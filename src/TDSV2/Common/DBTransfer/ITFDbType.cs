/*
 * Five named values; the example passes HTSL to SqlDbHelperITF.
 */
namespace TDSV2.Common.DBTransfer
{
    /// <summary>
    /// 接口数据库类型
    /// </summary>
    public enum ITFDbType
    {
        Dserp,
        HTSL,
        HTFFM,
        TYFFM,
        HQFFM
    }
}
