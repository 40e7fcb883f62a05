// Stand-in for the Asset Store's JSONObject parser, over System.Text.Json: only the read side the app uses.
using System.Linq;
using System.Text.Json.Nodes;

public class JSONObject
{
    private readonly JsonNode node;

    // A string value's text; null for any other kind of value.
    public string str;

    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false) : this(JsonNode.Parse(str))
    {
    }

    private JSONObject(JsonNode node)
    {
        this.node = node;
        if (node is JsonValue value && value.TryGetValue(out string text))
        {
            str = text;
        }
    }

    // Elements of an array, fields of an object.
    public int Count
    {
        get { return node is JsonArray array ? array.Count : node is JsonObject obj ? obj.Count : 0; }
    }

    public JSONObject this[int index]
    {
        get { return new JSONObject(node is JsonObject obj ? obj.ElementAt(index).Value : node.AsArray()[index]); }
    }

    public JSONObject GetField(string name)
    {
        return node is JsonObject obj && obj.TryGetPropertyValue(name, out var field) ? new JSONObject(field) : null;
    }
}
