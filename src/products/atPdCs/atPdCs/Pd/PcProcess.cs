/*
 * PC variant of Process, inheriting all its behaviour unchanged.
 */
using Newtonsoft.Json;
namespace prileVex.Pd
{
    class PcProcess:Process
    {


    }



}
