/*
 * The JSON reply envelope of outcome, status code and message; Data and Errors are left out of the
 * output when null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Utilities.Results
{
    public class ApiResponse<T> : IApiResponse<T>
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public T Data { get; set; }

        public bool Success { get; set; }

        public int StatusCode { get; set; }

        public string Message { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public List<string> Errors { get; set; }
    }
}
