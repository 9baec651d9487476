/*
 * PC-client variant of Sos; it adds nothing to the inherited behaviour.
 */
namespace prileVex.Hr
{
    class PcSos : Sos 
    {
    }
}
