/*
 * Declares PcAtt, which adds nothing and inherits every attendance operation from Att.
 */
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using prileVex.Helper;

namespace prileVex.Hr
{
  class PcAtt:Att
    {
    }
}
