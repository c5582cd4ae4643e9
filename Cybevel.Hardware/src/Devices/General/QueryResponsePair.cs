using System;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// Stores a device query and the device response.
    /// </summary>
    /// <remarks>Developed to store SCPI commands and responses.</remarks>
    public sealed class QueryResponsePair
    {
        /// <summary>
        /// Creates an instance of the QueryResponsePair class.
        /// </summary>
        /// <param name="query">The device query.</param>
        /// <param name="response">The device response or results of the query.</param>
        /// <exception cref="ArgumentNullException"/>
        public QueryResponsePair(string query, string response)
        {
            // Null is rejected but empty strings are accepted, so an empty device reply can still
            // be stored as a pair.
            Query = query ?? throw new ArgumentNullException(nameof(query));
            Response = response ?? throw new ArgumentNullException(nameof(response));
        }

        /// <summary>
        /// The device query.
        /// </summary>
        public string Query { get; }
        /// <summary>
        /// The device response.
        /// </summary>
        public string Response { get; }
    }
}
