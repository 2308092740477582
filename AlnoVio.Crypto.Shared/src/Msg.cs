/*
 * Topic and data string pair, serialized to JSON as "t" and "d".
 */
using System.Text.Json.Serialization;

namespace AlnoVio.Crypto.Shared;

public class Msg
{
	[JsonPropertyName("t")]
	public string Topic { get; set; }

	[JsonPropertyName("d")]
	public string Data { get; set; }
}
