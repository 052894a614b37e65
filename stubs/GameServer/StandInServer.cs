// Plain stand-in for the game's server and its billing server: the routes the game calls, answered from data/ and in-memory state.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Dict = System.Collections.Generic.Dictionary<string, string>;
public sealed class StandInServer : IDisposable {
  readonly HttpListener l = new();
  readonly string dir = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "data");
  readonly HashSet<string> ids = new();
  readonly Dictionary<string, long> chips = new();
  readonly List<Dict> buys = new();
  readonly Dictionary<string, byte[]> zips = new();
  public string Url;
  // Port 0 picks a free port.
  public static StandInServer Start(int port) {
    if (port == 0) { var t = new TcpListener(IPAddress.Loopback, 0); t.Start(); port = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
    var s = new StandInServer { Url = "http://127.0.0.1:" + port };
    s.l.Prefixes.Add(s.Url + "/");
    s.l.Start();
    _ = s.Loop();
    return s;
  }
  public void Dispose() => l.Close();
  async Task Loop() {
    while (true) {
      HttpListenerContext c;
      try { c = await l.GetContextAsync(); } catch { return; }
      _ = Task.Run(() => Serve(c));
    }
  }
  void Serve(HttpListenerContext c) {
    var q = c.Request; var o = c.Response; object r;
    try { lock (ids) r = Answer(q); } catch (Exception e) { r = e; }
    o.StatusCode = r == null ? 404 : r is Exception ? 500 : 200;
    var b = r as byte[] ?? Encoding.UTF8.GetBytes(r?.ToString() ?? "Not Found");
    o.ContentType = r is byte[] ? "application/octet-stream" : r is string s && s.StartsWith('<') ? "text/html; charset=utf-8" : "text/plain; charset=utf-8";
    Console.WriteLine(q.HttpMethod + " " + q.Url.PathAndQuery + " " + o.StatusCode);
    try { o.OutputStream.Write(b); o.Close(); } catch { }
  }
  object Answer(HttpListenerRequest q) {
    var path = q.Url.AbsolutePath;
    var m = Regex.Match(path, @"/(la_[a-z]+/storytext/stage\d+\.txt)$");
    if (m.Success) return Text(m.Groups[1].Value);
    m = Regex.Match(path, @"/zip/(\w+)/(slice\.txt|\1\.zip\.(\d+))$");
    if (m.Success) {
      var z = Zip(m.Groups[1].Value);
      if (z == null || !m.Groups[3].Success) return z == null ? null : "3";
      int k = int.Parse(m.Groups[3].Value), n = z.Length;
      return k is < 1 or > 3 ? null : z[(n * (k - 1) / 3)..(n * k / 3)];
    }
    var f = HttpUtility.ParseQueryString((q.Url.Query.TrimStart('?') + "&" + new StreamReader(q.InputStream).ReadToEnd()).Trim('&'));
    var p = Decode(f["data"]);
    var uid = p.GetValueOrDefault("uid") ?? f["uid"] ?? "";
    var now = DateTime.Now;
    var name = path[(path.LastIndexOf('/') + 1)..];
    switch (name) {
      case "time.php": return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "";
      case "timeformat.php": return now.ToString("yyyy/MM/dd HH:mm:ss");
      case "login.php": return ids.Contains(uid) ? "0" : "1";
      case "register.php": ids.Add(uid); return "OK";
      case "chip.php": long.TryParse(f["amount"], out var a); return (chips[uid] = chips.GetValueOrDefault(uid) + a) + "";
      case "actionNoah.php": Console.WriteLine("actionNoah " + f); return "OK";
      case "bind.php": return Encode(Text("bind.txt").Split('\n').Select(x => x.TrimEnd('\r').Split(',', 2)).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1]));
      case "default_config.php":
        var la = p.GetValueOrDefault("la") ?? "";
        return Text("config_" + (Regex.IsMatch(la, "^la_[a-z]+$") ? la : "la_en") + ".txt") ?? Text("config_la_en.txt");
      case "disp_1.php": case "disp_2.php": case "disp_3.php": case "disp_menu.php": return "<html><body><p>" + name + "</p></body></html>";
      case "item_payment_info.php": return Encode(Items());
      case "user_payment_info.php": case "verify_receipt.php": return Encode(buys.Where(x => x["uid"] == uid));
      case "buy.php":
        var it = Items().FirstOrDefault(x => x["data_item_id"] == p.GetValueOrDefault("item_id"));
        if (it == null) return "NG";
        buys.Add(new Dict { ["data_id"] = buys.Count + 1 + "", ["data_item_id"] = it["data_item_id"], ["uid"] = uid, ["data_payment_status"] = "20000",
          ["data_expire_date"] = it["data_payment_type"] == "2" ? now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss") : "0000-00-00 00:00:00", ["data_app_received_date"] = "0000-00-00 00:00:00" });
        return "OK";
      case "app_received.php":
        var got = Regex.Matches(p.GetValueOrDefault("data_ids") ?? "", @"\d+").Select(x => x.Value).ToHashSet();
        foreach (var x in buys.Where(x => x["uid"] == uid && got.Contains(x["data_id"]))) x["data_app_received_date"] = now.ToString("yyyy-MM-dd HH:mm:ss");
        return "OK";
    }
    return null;
  }
  string Text(string rel) { var x = Path.Combine(dir, rel); return File.Exists(x) ? File.ReadAllText(x) : null; }
  List<Dict> Items() => JsonSerializer.Deserialize<List<Dict>>(Text("items.json"));
  byte[] Zip(string name) {
    var d = Path.Combine(dir, "zip", name);
    if (!Directory.Exists(d)) return null;
    if (zips.TryGetValue(name, out var z)) return z;
    var ms = new MemoryStream();
    using (var a = new ZipArchive(ms, ZipArchiveMode.Create, true))
      foreach (var x in Directory.GetFiles(d, "*", SearchOption.AllDirectories).Order())
        a.CreateEntryFromFile(x, Path.GetRelativePath(Path.GetDirectoryName(d), x).Replace('\\', '/'));
    return zips[name] = ms.ToArray();
  }
  // The game's payload encoding: JSON, UTF-8, Base64 with '+'->'-', '/'->'_' and no '=' padding.
  public static string Encode(object v) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(v)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
  public static Dict Decode(string s) {
    try { s = s.Replace('-', '+').Replace('_', '/'); return JsonSerializer.Deserialize<Dict>(Convert.FromBase64String(s.PadRight((s.Length + 3) / 4 * 4, '='))) ?? new(); }
    catch { return new(); }
  }
}
