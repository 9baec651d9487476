/*
 * Phone variant of the inbound detail service; it adds nothing to CgDetail.
 */
namespace prileVex.Pu
{
    class PhoneCgDetail : CgDetail
    {
    }
}
