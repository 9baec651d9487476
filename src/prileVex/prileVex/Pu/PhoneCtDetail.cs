/*
 * Phone variant of the outbound detail service; it adds nothing to CtDetail.
 */
namespace prileVex.Pu
{
    class PhoneCtDetail : CtDetail
    {
    }
}
