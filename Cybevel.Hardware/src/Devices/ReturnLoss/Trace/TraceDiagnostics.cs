using Cybevel.Hardware.Converters;
using System.Text.Json.Serialization;

namespace Cybevel.Hardware.Devices.ReturnLoss.Trace
{
    /// <summary>
    /// Diagnostics of the last return loss trace, as the return loss meter reports them in JSON.
    /// </summary>
    public class TraceDiagnostics
    {
        /// <summary>
        /// Gets or sets the fibre type that the return loss meter is built for.
        /// </summary>
        [JsonConverter(typeof(JSONRLMTypeConverter))]
        public ERLMType RLMType { get; set; }

        /// <summary>
        /// Gets or sets the index of the trace point of the largest reflection.
        /// </summary>
        [JsonConverter(typeof(JSONIndexConverter))]
        public int Index { get; set; }
    }
}
