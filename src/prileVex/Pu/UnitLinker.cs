/*
 * Abstract base over BaseService whose protected constructor lets only subclasses create
 * instances.
 */
using prileVex.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;

namespace prileVex.Pu
{
    abstract class UnitLinker : BaseService
    {
        protected UnitLinker()
            : base()
        {
        }
    }
}
