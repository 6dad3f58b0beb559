/*
 * Holds the check type sent with a check request; the type is fixed by the constructor and cannot
 * be changed afterwards.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    public class DalsanorCheckData
    {
        [JsonPropertyName("check_type")]
        public DalsanorChecktype CheckType { get; }


        public DalsanorCheckData(DalsanorChecktype checktype)
        {
            CheckType = checktype;
        }
    }
}
