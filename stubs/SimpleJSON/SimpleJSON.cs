// Stand-in for the SimpleJSON library: JSON.Parse and JSONNode, parsing handed to System.Text.Json.
using System.Globalization;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) => JSONNode.Parse(text);
    }

    // Wraps a System.Text.Json node; a missing key/index or JSON null wraps null and compares equal to null.
    public class JSONNode
    {
        readonly JsonNode n;
        JSONNode(JsonNode node) { n = node; }

        public static JSONNode Parse(string text) =>
            new JSONNode(string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text));

        public JSONNode this[string key] =>
            new JSONNode(n is JsonObject o && key != null && o.TryGetPropertyValue(key, out var v) ? v : null);

        public JSONNode this[int i] => new JSONNode(
            n is JsonArray a ? (i >= 0 && i < a.Count ? a[i] : null) :
            n is JsonObject o && i >= 0 && i < o.Count ? o.GetAt(i).Value : null);

        public int Count => n is JsonArray a ? a.Count : n is JsonObject o ? o.Count : 0;

        // The node's plain value: a string's text, a number's or bool's JSON text, "" for objects/arrays.
        public string Value => n is JsonValue v
            ? (v.TryGetValue(out string s) ? s : v.ToJsonString())
            : n == null ? null : "";

        public double AsDouble => n is JsonValue v && v.TryGetValue(out bool b) ? (b ? 1 : 0)
            : double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        public int AsInt => (int)AsDouble;
        public float AsFloat => (float)AsDouble;
        public bool AsBool => n is JsonValue v && v.TryGetValue(out bool b) ? b
            : bool.TryParse(Value, out b) ? b : AsDouble != 0;

        public static implicit operator string(JSONNode d) => d?.Value;

        public static bool operator ==(JSONNode a, object b) =>
            b is null ? a is null || a.n == null : ReferenceEquals(a, b);
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => n?.GetHashCode() ?? 0;

        // JSON text of the node (a string node gives its quoted text), as SimpleJSON does.
        public override string ToString() => n?.ToJsonString() ?? "null";
    }
}
