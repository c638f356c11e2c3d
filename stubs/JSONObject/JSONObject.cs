// Stand-in for the JSONObject asset, written from how its callers in src/ use it.
// It hands the real work on to System.Text.Json.Nodes.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    // A C# null node is the "null" type: JSON null, or an empty object not yet filled.
    JsonNode node;

    public JSONObject()
    {
    }

    public JSONObject(string json)
    {
        node = JsonNode.Parse(json);
    }

    JSONObject(JsonNode node)
    {
        this.node = node;
    }

    public bool IsNull
    {
        get { return node == null; }
    }

    public string str
    {
        get { return Kind() == JsonValueKind.String ? node.GetValue<string>() : null; }
    }

    public long i
    {
        get
        {
            if (Kind() != JsonValueKind.Number)
            {
                return 0;
            }
            string text = node.ToJsonString();
            long l;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            {
                return l;
            }
            return (long)double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public float f
    {
        get
        {
            if (Kind() != JsonValueKind.Number)
            {
                return 0f;
            }
            return (float)double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
        }
    }

    public bool b
    {
        get { return Kind() == JsonValueKind.True; }
    }

    public List<JSONObject> list
    {
        get
        {
            List<JSONObject> result = new List<JSONObject>();
            if (node is JsonArray array)
            {
                foreach (JsonNode item in array)
                {
                    result.Add(new JSONObject(item));
                }
                return result;
            }
            if (node is JsonObject obj)
            {
                foreach (KeyValuePair<string, JsonNode> pair in obj)
                {
                    result.Add(new JSONObject(pair.Value));
                }
                return result;
            }
            return null;
        }
    }

    public void AddField(string name, string value)
    {
        AsObject()[name] = value == null ? null : JsonValue.Create(value);
    }

    public void AddField(string name, int value)
    {
        AsObject()[name] = JsonValue.Create(value);
    }

    public void AddField(string name, long value)
    {
        AsObject()[name] = JsonValue.Create(value);
    }

    public void AddField(string name, float value)
    {
        AsObject()[name] = JsonValue.Create(value);
    }

    public void AddField(string name, double value)
    {
        AsObject()[name] = JsonValue.Create(value);
    }

    public void AddField(string name, bool value)
    {
        AsObject()[name] = JsonValue.Create(value);
    }

    public void AddField(string name, JSONObject value)
    {
        // A name that is already set gets its value replaced here, where the JSONObject asset
        // appends a second field with the same name.
        AsObject()[name] = Attachable(value);
    }

    public void Add(JSONObject value)
    {
        if (node == null)
        {
            node = new JsonArray();
        }
        ((JsonArray)node).Add(Attachable(value));
    }

    public JSONObject GetField(string name)
    {
        JsonNode value;
        if (node is JsonObject obj && obj.TryGetPropertyValue(name, out value))
        {
            return new JSONObject(value);
        }
        return null;
    }

    public override string ToString()
    {
        return node == null ? "null" : node.ToJsonString(Options);
    }

    public static implicit operator bool(JSONObject o)
    {
        return !ReferenceEquals(o, null);
    }

    JsonValueKind Kind()
    {
        return node == null ? JsonValueKind.Null : node.GetValueKind();
    }

    JsonObject AsObject()
    {
        if (node == null)
        {
            node = new JsonObject();
        }
        return (JsonObject)node;
    }

    // A node can have only one parent, so one already placed in a tree is copied.
    static JsonNode Attachable(JSONObject value)
    {
        if (ReferenceEquals(value, null) || value.node == null)
        {
            return null;
        }
        return value.node.Parent == null ? value.node : value.node.DeepClone();
    }
}
