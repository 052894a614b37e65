// Plain stand-in for the small JSON reader: System.Text.Json into dictionaries, lists and plain values.
using System.Collections.Generic;
using System.Text.Json;
namespace MiniJSON {
public static class Json {
  public static object Deserialize(string s) {
    if (s == null) return null;
    try { using var d = JsonDocument.Parse(s); return V(d.RootElement); } catch (JsonException) { return null; }
  }
  static object V(JsonElement e) {
    switch (e.ValueKind) {
      case JsonValueKind.Object: var o = new Dictionary<string, object>(); foreach (var p in e.EnumerateObject()) o[p.Name] = V(p.Value); return o;
      case JsonValueKind.Array: var l = new List<object>(); foreach (var x in e.EnumerateArray()) l.Add(V(x)); return l;
      case JsonValueKind.String: return e.GetString();
      case JsonValueKind.Number: return e.TryGetInt64(out var n) ? n : (object)e.GetDouble();
      case JsonValueKind.True: return true;
      case JsonValueKind.False: return false;
      default: return null;
    }
  }
}
}
