namespace Fenvitia.FuFen
{
    /// <summary>
    /// 积分查询接口
    /// </summary>
    public class QueryBalanceDto
    {
    }
}
