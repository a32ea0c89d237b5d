// Stand-in for the telteNorU server (a replacement written for this project): reading loose JSON.
// Callers send numbers as numbers or as text and name fields in either case, so reading is lenient.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelteNorU;

internal static class Json
{
    private static readonly JsonNodeOptions options = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

    public static JsonNode ParseOrNull(string text)
    {
        try
        {
            return JsonNode.Parse(text, options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static async Task<JsonNode> ReadBody(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        return ParseOrNull(await reader.ReadToEndAsync());
    }

    // A number, or text holding one
    public static int? Int(JsonNode node)
    {
        if (node is JsonValue value)
        {
            if (value.TryGetValue(out int i))
            {
                return i;
            }
            if (value.TryGetValue(out double d))
            {
                return (int)d;
            }
            if (value.TryGetValue(out string s) && int.TryParse(s, out i))
            {
                return i;
            }
        }
        return null;
    }

    public static string Text(JsonNode node)
    {
        if (node is JsonValue value && value.TryGetValue(out string s))
        {
            return s;
        }
        return node?.ToJsonString();
    }
}
