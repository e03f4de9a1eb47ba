// Working replacement for the SimpleJSON parser: Parse, the string indexer and the As* readers,
// handing on to System.Text.Json. A missing key reads as an empty node (0, false).
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON {
    public class JSONNode {
        readonly JsonElement element;
        internal JSONNode(JsonElement element) { this.element = element; }

        public JSONNode this[string key] =>
            new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement v) ? v : default);

        string Value => element.ValueKind == JsonValueKind.String ? element.GetString()
            : element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText();

        public int AsInt => (int)AsFloat;
        public float AsFloat => float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0;
        public bool AsBool => bool.TryParse(Value, out bool b) ? b : AsInt != 0;
    }

    public static class JSON {
        public static JSONNode Parse(string json) => new JSONNode(JsonDocument.Parse(json).RootElement);
    }
}
