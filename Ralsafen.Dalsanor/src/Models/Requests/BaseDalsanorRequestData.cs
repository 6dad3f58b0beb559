/*
 * Request bodies derive from this class, and its constructor fills CheckData from the given check
 * type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests;

public class BaseDalsanorRequestData
{
    [JsonPropertyName("checkData")]
    public DalsanorCheckData CheckData
    { get; init; }


    public BaseDalsanorRequestData(DalsanorChecktype checktype)
    {
        CheckData = new(checktype);
    }
}
