/*
 * A Plan subclass that supports no PlanNum requests and adds no setup of its own.
 */
using System;
using prileVex.Helper;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace prileVex.Pd
{
    class PhonePlan : Plan
    {
        public override PageResponse PlanNum(string requestXml)
        {
            // Every call throws, whatever requestXml holds, including null or empty input.
            throw new NotSupportedException();
        }

        public PhonePlan()
        {

        }
    }
}
