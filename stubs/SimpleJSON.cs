// Stand-in for the SimpleJSON library: a JSON node tree (objects keep key order) parsed with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            try { using (var d = JsonDocument.Parse(text)) return Conv(d.RootElement); }
            catch (Exception) { return null; }
        }

        static JSONNode Conv(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var c = new JSONClass();
                    foreach (var p in e.EnumerateObject()) c[p.Name] = Conv(p.Value);
                    return c;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var x in e.EnumerateArray()) a.Items.Add(Conv(x));
                    return a;
                case JsonValueKind.String: return new JSONData(e.GetString(), false);
                case JsonValueKind.Null: return new JSONData(null, true);
                default: return new JSONData(e.GetRawText(), true);
            }
        }

        internal static string Quote(string s) { return "\"" + JsonEncodedText.Encode(s, JavaScriptEncoder.UnsafeRelaxedJsonEscaping) + "\""; }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[string key] { get { return new JSONLazy(this, key); } set { } }
        public virtual string Value { get { return ""; } set { } }
        protected virtual void SetNumber(string text) { }

        public int AsInt
        {
            get { double d; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0; }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture)); }
        }

        public float AsFloat
        {
            get { float f; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f; }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture)); }
        }

        static bool IsNull(object o) { return ReferenceEquals(o, null) || o is JSONLazy; }
        public static bool operator ==(JSONNode a, object b) { return ReferenceEquals(a, b) || (IsNull(a) && IsNull(b)); }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object o) { return this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static implicit operator string(JSONNode n) { return n == null ? null : n.Value; }
        public static implicit operator JSONNode(string s) { return new JSONData(s, s == null); }
    }

    public class JSONData : JSONNode
    {
        string text;
        bool raw;
        public JSONData(string text, bool raw) { this.text = text; this.raw = raw; }
        public override string Value { get { return text; } set { text = value; raw = false; } }
        protected override void SetNumber(string t) { text = t; raw = true; }
        public override string ToString() { return text == null ? "null" : raw ? text : JSON.Quote(text); }
    }

    public class JSONClass : JSONNode
    {
        readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get { JSONNode n; return items.TryGetValue(key, out n) ? n : new JSONLazy(this, key); }
            set { items[key] = value ?? new JSONData(null, true); }
        }

        public override string ToString() { return "{" + string.Join(",", items.Select(p => JSON.Quote(p.Key) + ":" + p.Value.ToString())) + "}"; }
    }

    public class JSONArray : JSONNode
    {
        public readonly List<JSONNode> Items = new List<JSONNode>();
        public override string ToString() { return "[" + string.Join(",", Items) + "]"; }
    }

    class JSONLazy : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;
        public JSONLazy(JSONNode parent, string key) { this.parent = parent; this.key = key; }

        public override JSONNode this[string k] { get { return base[k]; } set { var c = new JSONClass(); c[k] = value; parent[key] = c; } }
        public override string Value { get { return null; } set { parent[key] = new JSONData(value, false); } }
        protected override void SetNumber(string t) { parent[key] = new JSONData(t, true); }
        public override string ToString() { return "null"; }
    }
}
