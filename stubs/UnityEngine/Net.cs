// Plain stand-in for the Unity engine: web requests, all sent to the GAME_SERVER base keeping path and query.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace UnityEngine {
public class WWWForm {
  internal List<KeyValuePair<string, string>> f = new();
  public void AddField(string fieldName, string value) => f.Add(new(fieldName, value));
}
public class WWW : IDisposable {
  static readonly HttpClient http = new(new HttpClientHandler { UseProxy = false });
  readonly CancellationTokenSource cts = new();
  volatile bool done;
  public string url { get; }
  public string text { get; private set; } = "";
  public byte[] bytes { get; private set; } = new byte[0];
  public string error { get; private set; }
  public bool isDone => done;
  public float progress => done ? 1 : 0;
  public WWW(string url) : this(url, null) { }
  public WWW(string url, WWWForm form) {
    this.url = url;
    Task.Run(async () => {
      try {
        var to = (Host.Env("GAME_SERVER") ?? "http://127.0.0.1:5080").TrimEnd('/') + new Uri(url).PathAndQuery;
        using var r = form == null ? await http.GetAsync(to, cts.Token) : await http.PostAsync(to, new FormUrlEncodedContent(form.f), cts.Token);
        bytes = await r.Content.ReadAsByteArrayAsync(cts.Token);
        text = Encoding.UTF8.GetString(bytes);
        if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
      } catch (Exception e) { error = e.Message; }
      done = true;
    });
  }
  public void Dispose() => cts.Cancel();
}
}
