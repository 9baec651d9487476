namespace prileVex.Hr
{
    //PC的实现
    class PcExtraIn : ExtraIn
    {
    }
}
