/*
 * PC-client variant of Post; it adds nothing to the inherited behaviour.
 */
namespace prileVex.Hr
{
    class PcPost : Post 
    {
    }
}
