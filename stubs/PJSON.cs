// Stand-in for the PJSON decoder: JSON text to List<object>, Dictionary<string, object>, string, double, bool or null.
using System;
using System.Collections.Generic;
using System.Text.Json;

public static class PJSON
{
    public static object JsonDecode(string json)
    {
        try { using (var d = JsonDocument.Parse(json)) return Conv(d.RootElement); }
        catch (Exception) { return null; }
    }

    static object Conv(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var d = new Dictionary<string, object>();
                foreach (var p in e.EnumerateObject()) d[p.Name] = Conv(p.Value);
                return d;
            case JsonValueKind.Array:
                var l = new List<object>();
                foreach (var x in e.EnumerateArray()) l.Add(Conv(x));
                return l;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }
}
