// Stand-in of the SimpleJSON library: a JSON tree read by key or index, with the conversions the
// game uses. Parsing is handed to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Parse copies the System.Text.Json tree into JSONNode objects before the document is
    /// disposed; callers then read those nodes by key or index, or as a string or int.
    /// </summary>
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                return JSONNode.From(doc.RootElement);
            }
        }
    }

    /// <summary>An object, an array or a value; a missing key reads as an empty node.</summary>
    public class JSONNode
    {
        Dictionary<string, JSONNode> members;
        List<JSONNode> items;
        string value;
        bool quoted;

        internal static JSONNode From(JsonElement e)
        {
            JSONNode n = new JSONNode();
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    n.members = e.EnumerateObject().ToDictionary(p => p.Name, p => From(p.Value));
                    break;
                case JsonValueKind.Array:
                    n.items = e.EnumerateArray().Select(From).ToList();
                    break;
                case JsonValueKind.String:
                    n.value = e.GetString();
                    n.quoted = true;
                    break;
                case JsonValueKind.Null:
                    break;
                default:
                    n.value = e.GetRawText();
                    break;
            }
            return n;
        }

        public JSONNode this[string key]
        {
            get
            {
                JSONNode n;
                // A missing key gives a new empty node that compares unequal to null in this stub,
                // while SimpleJSON returns a lazy creator that compares equal to null.
                return members != null && members.TryGetValue(key, out n) ? n : new JSONNode();
            }
            set
            {
                if (members == null) members = new Dictionary<string, JSONNode>();
                members[key] = value;
            }
        }

        public JSONNode this[int index]
        {
            get { return items != null && index >= 0 && index < items.Count ? items[index] : new JSONNode(); }
        }

        public int Count { get { return members != null ? members.Count : (items != null ? items.Count : 0); } }

        public int AsInt
        {
            get
            {
                double d;
                return value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        public static implicit operator JSONNode(string s) { return new JSONNode { value = s, quoted = true }; }

        public static implicit operator JSONNode(int i) { return new JSONNode { value = i.ToString(CultureInfo.InvariantCulture) }; }

        public static implicit operator string(JSONNode n) { return n == null ? null : n.value; }

        public override string ToString()
        {
            if (members != null) return "{" + string.Join(",", members.Select(m => JsonSerializer.Serialize(m.Key) + ":" + m.Value)) + "}";
            if (items != null) return "[" + string.Join(",", items) + "]";
            if (value == null) return "null";
            return quoted ? JsonSerializer.Serialize(value) : value;
        }
    }
}
