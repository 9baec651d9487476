/*
 * PC variant of the outbound detail service; all behaviour comes from CtDetail.
 */
namespace prileVex.Pu
{
    class PcCtDetail : CtDetail
    {
    }
}
