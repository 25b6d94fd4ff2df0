/*
 * Carries supply and extract airflow and pressure drop as strings, mapped to lowercase JSON names
 * such as supplyairflow by the JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace DalneNex.Connect.Common
{
    public class DuctValues
    {
        [JsonProperty("supplyairflow")]
        public string SupplyAirflow { get; set; }

        [JsonProperty("supplypressuredrop")]
        public string SupplyPressureDrop { get; set; }

        [JsonProperty("extractairflow")]
        public string ExtractAirflow { get; set; }

        [JsonProperty("extractpressuredrop")]
        public string ExtractPressureDrop { get; set; }
    }
}
