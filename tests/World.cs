using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using SylaRiaFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts in a fresh world: the engine reset, the game's static state as it was at start, a new data
// folder and device id, and the server stand-in on loopback.
static class World
{
  // The server stand-in shares this process's thread pool: spare threads keep its blocking reads from starving the game's requests.
  static readonly bool pool = System.Threading.ThreadPool.SetMinThreads(32, 32);
  static readonly StandInServer server = StandInServer.Start(0);
  static readonly (FieldInfo field, object value)[] start = new[] { typeof(App).Assembly, typeof(AdManager).Assembly }
    .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
    .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
    .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();

  public static string Data => Application.persistentDataPath;

  public static void Fresh()
  {
    Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
    Environment.SetEnvironmentVariable("GAME_DEVICE_ID", null);
    Relaunch();
  }

  /// <summary>A new launch on the same device: the data folder stays.</summary>
  public static void Relaunch()
  {
    Host.Reset();
    foreach (var (field, value) in start)
      field.SetValue(null, value is IEnumerable && !(value is string) && !field.FieldType.IsArray ? Activator.CreateInstance(value.GetType()) : value);
    Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
    Scenes.Register();
  }

  /// <summary>Loads a scene as the game does and runs frames until done holds.</summary>
  public static void Load(string scene, Func<bool> done)
  {
    Application.LoadLevel(scene);
    Until(done);
  }

  /// <summary>Runs frames until done holds; a busy machine gets up to 30 s of real time.</summary>
  public static void Until(Func<bool> done, int frames = 3000)
  {
    var clock = System.Diagnostics.Stopwatch.StartNew();
    bool ok;
    while (!(ok = Host.RunUntil(done, frames)) && clock.Elapsed.TotalSeconds < 30) { }
    Assert.True(ok, "timed out; log tail:\n" + string.Join("\n", Host.Log.TakeLast(15)));
  }

  public static string TextOf(string path) => GameObject.Find(path)?.GetComponent<UnityEngine.UI.Text>().text;

  public static bool Logged(string text) => Host.Log.Any(line => line.Contains(text));
}
