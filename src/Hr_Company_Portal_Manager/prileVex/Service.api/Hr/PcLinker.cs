/*
 * Linker variant for "PC" and unrecognized clients; inherits all Linker behavior unchanged.
 */
using System.Data.SqlClient;
using System.Web;
using System.Security.Cryptography;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using prileVex.Helper;

namespace prileVex.Hr
{
    class PcLinker:Linker
    {
        
    }
}
