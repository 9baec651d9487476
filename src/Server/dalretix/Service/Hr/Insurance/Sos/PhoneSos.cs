/*
 * Phone-client variant of Sos; all behaviour comes from the Sos base.
 */
namespace prileVex.Hr
{
    class PhoneSos : Sos 
    {
    }
}
