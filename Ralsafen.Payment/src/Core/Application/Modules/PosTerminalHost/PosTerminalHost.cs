/*
 * Defines the JSON shape of a list of POS terminals, each with a GUID, a name and a serial number;
 * the attributes fix property names regardless of serializer naming policy.
 */
using System.Text.Json.Serialization;

namespace Ralsafen.Payment.Core.Application.Modules.PosTerminalHost;

public class PosTerminalHost
{
	[JsonPropertyName("PosTerminals")]
	public List<PosTerminalDto> PosTerminals { get; set; } = [];
}

public class PosTerminalDto
{
    [JsonPropertyName("Id")]
    public Guid Id { get; set; }

    [JsonPropertyName("Name")]
    public string Name { get; set; }

    [JsonPropertyName("SerialNumber")]
    public string SerialNumber { get; set; }
}
