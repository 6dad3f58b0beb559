using Ralsafen.Dalsanor.Models.Requests;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// Wraps a request body under the "requestData" key, the same shape as DalsanorRequest.
    /// </summary>
    public class DalsanorBaseCommand<T> where T : BaseDalsanorRequestData
    {
        [JsonPropertyName("requestData")]
        public required T RequestData
        { get; set; }
    }
}
