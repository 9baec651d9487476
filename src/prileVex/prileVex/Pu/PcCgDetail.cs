/*
 * PC variant of the inbound detail service; all behaviour comes from CgDetail.
 */
namespace prileVex.Pu
{
    class PcCgDetail : CgDetail
    {
    }
}
