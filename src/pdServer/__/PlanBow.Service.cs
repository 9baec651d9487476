namespace prileVex.Pd
{
    /// <summary>
    /// 计划工序
    /// </summary>
    abstract class PlanBow : BaseService
    {
    }
}
