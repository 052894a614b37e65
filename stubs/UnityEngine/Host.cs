// Plain stand-in for the Unity engine: the frame loop, messages, copies, prefab layouts and the text screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.UI;
namespace UnityEngine {
public static class Host {
  public static List<string> Log = new();
  public static bool quit;
  internal static List<GameObject> roots = new();
  internal static List<Object> doomed = new();
  internal static List<Coroutine> cos = new();
  internal static Dictionary<string, string[]> scenes = new();
  internal static string level;
  internal static int inert, frame;
  static readonly Assembly Eng = typeof(Object).Assembly;
  const BindingFlags BF = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

  public static void Reset() {
    foreach (var r in roots.ToArray()) Kill(r);
    roots.Clear(); doomed.Clear(); cos.Clear(); level = null; quit = false;
    Time.timeScale = 1; Time.time = 0; Input.down = Input.held = Input.up = false;
    Application.loadedLevelName = ""; Resources.cache.Clear(); PlayerPrefs.d = null; Log.Clear();
  }
  public static void RegisterScene(string name, params string[] prefabPaths) => scenes[name] = prefabPaths;
  public static void Frame() {
    frame++; Time.deltaTime = .05f * Time.timeScale; Time.time += Time.deltaTime; Time.realtimeSinceStartup += .05f;
    var cs = All(true).SelectMany(g => g.comps.ToArray()).ToArray();
    foreach (var c in cs) if (!c.dead && c.awoken && !c.started && On(c) && c.go.activeInHierarchy) { c.started = true; Msg(c, "Start"); }
    foreach (var c in cs) if (!c.dead && c.started && On(c) && c.go.activeInHierarchy) Msg(c, "Update");
    foreach (var c in cos.ToArray()) if (!c.done && Ready(c)) Run(c);
    while (doomed.Count > 0) { var d = doomed.ToArray(); doomed.Clear(); foreach (var o in d) Kill(o); }
    if (level != null) {
      var n = level; level = null;
      foreach (var r in roots.ToArray()) if (!r.keep) Kill(r);
      Application.loadedLevelName = n;
      foreach (var p in scenes[n]) { var a = Resources.Load<GameObject>(p); if (a == null) Debug.LogError("No prefab layout " + p); else Copy(a, false); }
    }
    Thread.Sleep(1);
  }
  public static void Frames(int n) { for (int i = 0; i < n && !quit; i++) Frame(); }
  public static bool RunUntil(Func<bool> done, int maxFrames = 3000) {
    for (int i = 0; i < maxFrames && !quit && !done(); i++) Frame();
    return done();
  }
  public static bool Send(string objectNameOrPath, string method, string arg = null) {
    var g = GameObject.Find(objectNameOrPath);
    if (g == null) { Debug.LogWarning("Send: no object " + objectNameOrPath); return false; }
    g.SendMessage(method, arg); return true;
  }
  public static void Tap(float x, float y) {
    Input.mousePosition = new Vector3(x, y, 0); Input.down = Input.held = true; Frame();
    Input.down = Input.held = false; Input.up = true; Frame(); Input.up = false;
  }
  public static string Show(string objectName = null) {
    var sb = new StringBuilder();
    if (objectName == null) foreach (var r in roots.ToArray()) { if (r.activeSelf) Tree(r, 0, sb); }
    else { var g = GameObject.Find(objectName); if (g == null) return "not found: " + objectName + "\n"; Tree(g, 0, sb); }
    return sb.ToString();
  }
  static void Tree(GameObject g, int d, StringBuilder sb) {
    sb.Append(' ', d * 2).Append(g.name);
    foreach (var c in g.comps) {
      if (c is Text t && t.enabled) sb.Append(" \"").Append(t.text?.Replace("\n", "\\n")).Append('"');
      var s = c is Image i && i.enabled ? i.sprite : c is SpriteRenderer r && r.enabled ? r.sprite : null;
      if (s != null) sb.Append(" [").Append(s.name).Append(']');
    }
    sb.Append('\n');
    foreach (var k in g.transform.kids) if (k.go.activeSelf) Tree(k.go, d + 1, sb);
  }

  internal static string Env(string n) { var v = Environment.GetEnvironmentVariable(n); return string.IsNullOrEmpty(v) ? null : v; }
  internal static List<GameObject> All(bool active) {
    var l = new List<GameObject>();
    void Add(GameObject g) { if (active && !g.activeSelf) return; l.Add(g); foreach (var k in g.transform.kids) Add(k.go); }
    foreach (var r in roots.ToArray()) Add(r);
    return l;
  }
  static bool On(Component c) => c is not Behaviour b || b.enabled;

  // Messages: found by name on the game's own classes, any access level; errors are logged and the loop goes on.
  static readonly Dictionary<(Type, string), MethodInfo> methods = new();
  internal static void Msg(Component c, string m, object a = null) {
    var t = c.GetType();
    if (!methods.TryGetValue((t, m), out var mi)) {
      for (var x = t; mi == null && x.Assembly != Eng; x = x.BaseType) mi = x.GetMethods(BF).FirstOrDefault(i => i.Name == m);
      methods[(t, m)] = mi;
    }
    if (mi == null) return;
    var ps = new object[mi.GetParameters().Length];
    if (ps.Length > 0) ps[0] = a;
    try { if (mi.Invoke(c, ps) is IEnumerator e && c is MonoBehaviour b) b.StartCoroutine(e); }
    catch (Exception e) { Err(e); }
  }
  static void Err(Exception e) {
    if (e is TargetInvocationException { InnerException: { } i }) e = i;
    Debug.LogError(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
  }
  internal static void Wake(Component c) {
    if (!c.awoken) { c.awoken = true; Msg(c, "Awake"); }
    if (!c.lit && !c.dead && On(c) && c.go.activeInHierarchy) { c.lit = true; Msg(c, "OnEnable"); }
  }
  internal static void Sleep(Component c) { if (c.lit) { c.lit = false; Msg(c, "OnDisable"); } }
  internal static void Activity(GameObject g, bool was) { if (was != g.activeInHierarchy) Walk(g, !was); }
  static void Walk(GameObject g, bool on) {
    foreach (var c in g.comps.ToArray()) {
      if (c.dead || g.activeInHierarchy != on) continue;
      if (on) Wake(c); else { Sleep(c); Stop(c); }
    }
    foreach (var k in g.transform.kids.ToArray()) if (k.go.activeSelf) Walk(k.go, on);
  }
  internal static void Kill(Object o) {
    if (!Object.Alive(o)) return;
    if (o is GameObject g) {
      foreach (var k in g.transform.kids.ToArray()) Kill(k.go);
      foreach (var c in g.comps.ToArray()) Kill(c);
      g.dead = g.transform.dead = true;
      if (g.transform.p != null) g.transform.p.kids.Remove(g.transform); else roots.Remove(g);
    } else if (o is Component c) {
      if (c is Transform) return;
      Sleep(c); if (c.awoken) Msg(c, "OnDestroy");
      Stop(c); c.dead = true; c.go.comps.Remove(c);
    } else o.dead = true;
  }

  // Coroutines: each holds a stack of nested enumerators and what it waits for.
  internal static void Stop(Component o) { foreach (var c in cos.ToArray()) if (c.o == o) { c.done = true; cos.Remove(c); } }
  static bool Ready(Coroutine c) => c.w switch {
    Coroutine w => w.done,
    WWW w => w.isDone && frame > c.f,
    WaitForSeconds => frame > c.f && Time.time >= c.t - 1e-4f,
    _ => frame > c.f };
  internal static void Run(Coroutine c) {
    while (!c.done) {
      if (!c.o || !c.o.go.activeInHierarchy) { c.done = true; cos.Remove(c); return; }
      var e = c.s.Peek(); bool more;
      try { more = e.MoveNext(); } catch (Exception x) { Err(x); c.s.Clear(); more = false; }
      if (c.done) return;
      if (!more) {
        if (c.s.Count > 0) c.s.Pop();
        if (c.s.Count > 0) continue;
        c.done = true; cos.Remove(c);
        foreach (var w in cos.ToArray()) if (w.w == c && !w.done) Run(w);
        return;
      }
      var y = e.Current;
      if (y is IEnumerator n) { c.s.Push(n); continue; }
      if (y is Coroutine k && k.done) continue;
      c.w = y; c.f = frame;
      if (y is WaitForSeconds s) c.t = Time.time + s.s;
      return;
    }
  }

  // Copies: a GameObject tree with its components; serialized fields are copied and references into the tree remapped.
  internal static Object Copy(Object o, bool clone) {
    if (o is not GameObject && o is not Component) return o.Dup();
    var s = o as GameObject ?? ((Component)o).go;
    var m = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
    GameObject g;
    inert++;
    try {
      g = Clone(s, m);
      foreach (var (k, v) in m) if (k is Component c && c is not Transform) foreach (var f in Fields(c.GetType())) f.SetValue(v, Remap(f.GetValue(c), m));
    } finally { inert--; }
    foreach (var x in m.Values) if (x is GameObject y) y.asset = false;
    g.transform.localPosition = s.transform.position;
    if (clone) g.name += "(Clone)";
    roots.Add(g);
    if (g.activeSelf) Walk(g, true);
    return (Object)m[o];
  }
  static GameObject Clone(GameObject s, Dictionary<object, object> m) {
    var g = new GameObject(s.name) { tag = s.tag, activeSelf = s.activeSelf };
    Transform t = g.transform, st = s.transform;
    m[s] = g; m[st] = t;
    t.localPosition = st.localPosition; t.rotation = st.rotation; t.localScale = st.localScale;
    foreach (var c in s.comps) if (c is not Transform) { var n = (Component)Activator.CreateInstance(c.GetType(), true); n.go = g; g.comps.Add(n); m[c] = n; }
    foreach (var k in st.kids) Clone(k.go, m).transform.SetParent(t, false);
    return g;
  }
  static readonly Dictionary<Type, FieldInfo[]> fields = new();
  static FieldInfo[] Fields(Type t) {
    if (fields.TryGetValue(t, out var r)) return r;
    var l = new List<FieldInfo>();
    for (var x = t; x != typeof(Component); x = x.BaseType)
      foreach (var f in x.GetFields(BF)) if (x.Assembly == Eng || Serialized(f) && Kind(f.FieldType)) l.Add(f);
    return fields[t] = l.ToArray();
  }
  static bool Serialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute));
  static bool Kind(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
    || (t.IsArray ? Kind(t.GetElementType()) : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Kind(t.GetGenericArguments()[0]));
  static object Remap(object v, Dictionary<object, object> m) {
    if (v is Object o) return m.TryGetValue(o, out var r) ? r : o;
    if (v is Array a) { var b = (Array)a.Clone(); for (int i = 0; i < b.Length; i++) b.SetValue(Remap(a.GetValue(i), m), i); return b; }
    if (v is IList l && v.GetType().IsGenericType) { var n = (IList)Activator.CreateInstance(v.GetType()); foreach (var x in l) n.Add(Remap(x, m)); return n; }
    return v;
  }

  // Prefab layouts: "Name: Component, Component #Tag inactive pos=x,y,z", two spaces of indent a level.
  internal static GameObject Layout(string[] lines) {
    var stack = new List<GameObject>(); var all = new List<GameObject>();
    inert++;
    try {
      foreach (var line in lines) {
        var s = line.Trim();
        if (s == "") continue;
        int lvl = Math.Min((line.Length - line.TrimStart(' ').Length) / 2, stack.Count), c = s.IndexOf(':');
        var plain = new List<string>(); string tag = null; bool off = false; Vector3? pos = null;
        foreach (var w in (c < 0 ? s : s[(c + 1)..]).Split(' ', StringSplitOptions.RemoveEmptyEntries))
          if (w[0] == '#') tag = w[1..];
          else if (w == "inactive") off = true;
          else if (w.StartsWith("pos=")) { var v = w[4..].Split(','); float P(int i) => i < v.Length && float.TryParse(v[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0; pos = new Vector3(P(0), P(1), P(2)); }
          else plain.AddRange(w.Split(',', StringSplitOptions.RemoveEmptyEntries));
        var g = new GameObject(c < 0 ? string.Join(" ", plain) : s[..c].Trim());
        if (tag != null) g.tag = tag;
        if (off) g.activeSelf = false;
        if (pos != null) g.transform.localPosition = pos.Value;
        if (lvl > 0) g.transform.SetParent(stack[lvl - 1].transform, false);
        stack.RemoveRange(lvl, stack.Count - lvl); stack.Add(g); all.Add(g);
        if (c >= 0) foreach (var n in plain) { var t = Type(n); if (t == null) Debug.LogError("Unknown component " + n); else if (t != typeof(Transform)) g.AddComponent(t); }
      }
      foreach (var g in all) foreach (var c in g.comps) for (var t = c.GetType(); t.Assembly != Eng; t = t.BaseType)
        foreach (var f in t.GetFields(BF))
          if (Serialized(f) && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) && f.GetValue(c) == null
              && all.FirstOrDefault(x => x.name == f.Name) is { } o)
            f.SetValue(c, f.FieldType == typeof(GameObject) ? o : o.GetComponent(f.FieldType));
    } finally { inert--; }
    return all.FirstOrDefault();
  }
  static readonly Dictionary<string, Type> types = new();
  static Type Type(string n) {
    if (types.TryGetValue(n, out var r)) return r;
    foreach (var a in new[] { "Game", "Plugins" }) try { Assembly.Load(a); } catch { }
    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
      if (a == Eng || a.GetReferencedAssemblies().Any(x => x.Name == Eng.GetName().Name)) {
        Type[] ts; try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
        r ??= ts.FirstOrDefault(x => x.Name == n && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract);
      }
    return r == null ? null : types[n] = r;
  }
}
}
