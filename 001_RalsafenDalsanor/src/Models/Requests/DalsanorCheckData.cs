using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public record class DalsanorCheckData
    {
        /// <summary>
        /// The check type is fixed at construction, because CheckType has no setter.
        /// </summary>
        public DalsanorCheckData(DalsanorChecktype checktype)
        {
            CheckType = checktype;
        }

        [JsonPropertyName("check_type")]
        public DalsanorChecktype CheckType { get; }

        private DalsanorReceipt _receipt { get; set; } = new();
    }
}
