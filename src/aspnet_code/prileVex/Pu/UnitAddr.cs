/*
 * Abstract base for unit-address services that adds nothing to BaseService.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using prileVex.Helper;

namespace prileVex.Pu
{
    abstract class UnitAddr:BaseService
    {
    }
}
