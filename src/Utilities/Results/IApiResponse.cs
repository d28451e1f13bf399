/*
 * Serializable API response envelope carrying a payload, success flag, status code, message and
 * error list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lorvevia.Core.Utilities.Results
{
    public interface IApiResponse<T>
    {
        /// <summary>
        /// EmitDefaultValue false lets a data-contract serializer omit Data when it holds its
        /// default value, such as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        T Data { get; set; }

        [DataMember]
        bool Success { get; set; }

        [DataMember]
        int StatusCode { get; set; }

        [DataMember]
        string Message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        List<string> Errors { get; set; }
    }
}
