// Plain stand-in for the Unity engine: objects, components, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 660, 661
namespace UnityEngine {
public class Object {
  internal bool dead;
  public virtual string name { get; set; }
  internal static bool Alive(Object o) => (object)o != null && !o.dead;
  public static bool operator ==(Object a, Object b) { bool x = Alive(a), y = Alive(b); return x && y ? ReferenceEquals(a, b) : x == y; }
  public static bool operator !=(Object a, Object b) => !(a == b);
  public static implicit operator bool(Object o) => Alive(o);
  internal Object Dup() => (Object)MemberwiseClone();
  public static void Destroy(Object o) { if (Alive(o)) Host.doomed.Add(o); }
  public static void DestroyImmediate(Object o) => Host.Kill(o);
  public static Object Instantiate(Object o) => Host.Copy(o, true);
  public static T Instantiate<T>(T o) where T : Object => (T)Host.Copy(o, true);
  public static void DontDestroyOnLoad(Object o) { var t = (o as GameObject ?? (o as Component)?.go)?.transform; while (t?.p != null) t = t.p; if (t != null) t.go.keep = true; }
  public static T[] FindObjectsOfType<T>() where T : Object => Host.All(true).SelectMany(g => g.comps.Prepend<Object>(g)).OfType<T>().ToArray();
}

public sealed class GameObject : Object {
  internal List<Component> comps = new();
  internal bool asset, keep;
  public string tag = "Untagged";
  public bool activeSelf { get; internal set; } = true;
  public Transform transform { get; }
  public GameObject(string name = "New Game Object") {
    this.name = name; asset = Host.inert > 0;
    comps.Add(transform = new Transform { go = this });
    if (!asset) Host.roots.Add(this);
  }
  public bool activeInHierarchy => activeSelf && !asset && !dead && (transform.p == null || transform.p.go.activeInHierarchy);
  public void SetActive(bool v) { if (activeSelf == v || dead) return; bool was = activeInHierarchy; activeSelf = v; Host.Activity(this, was); }
  public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
  public Component AddComponent(Type t) {
    var c = (Component)Activator.CreateInstance(t, true); c.go = this; comps.Add(c);
    if (activeInHierarchy) Host.Wake(c);
    return c;
  }
  public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
  public Component GetComponent(Type t) => comps.Find(t.IsInstanceOfType);
  public T GetComponentInChildren<T>() {
    if (!activeInHierarchy) return default;
    var r = GetComponent<T>();
    foreach (var k in transform.kids) if (r == null) r = k.go.GetComponentInChildren<T>();
    return r;
  }
  public void SendMessage(string m, object a = null) { foreach (var c in comps.ToArray()) if (!c.dead) Host.Msg(c, m, a); }
  public static GameObject Find(string n) { var p = n.Split('/'); return Host.All(true).FirstOrDefault(g => Match(g.transform, p)); }
  static bool Match(Transform t, string[] p) {
    for (int i = p.Length - 1; i >= 0; i--, t = t.p) {
      if (i == 0 && p[0] == "" && p.Length > 1) return t == null;
      if (t == null || t.go.name != p[i]) return false;
    }
    return true;
  }
  public static GameObject[] FindGameObjectsWithTag(string t) => Host.All(true).Where(g => g.tag == t).ToArray();
  public static GameObject FindGameObjectWithTag(string t) => FindGameObjectsWithTag(t).FirstOrDefault();
}

public class Component : Object {
  internal GameObject go;
  internal bool awoken, started, lit;
  public GameObject gameObject => go;
  public Transform transform => go.transform;
  public override string name { get => go.name; set => go.name = value; }
  public string tag { get => go.tag; set => go.tag = value; }
  public T GetComponent<T>() => go.GetComponent<T>();
  public Component GetComponent(Type t) => go.GetComponent(t);
  public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
  public void SendMessage(string m, object a = null) => go.SendMessage(m, a);
}

// Position composes by adding the parent's position; rotation and scale are kept but not composed.
public class Transform : Component, IEnumerable {
  internal Transform p;
  internal List<Transform> kids = new();
  internal Transform() { }
  public Vector3 localPosition;
  public Quaternion rotation = Quaternion.identity;
  public Vector3 localScale = Vector3.one;
  public Vector3 position { get => p == null ? localPosition : p.position + localPosition; set => localPosition = p == null ? value : value - p.position; }
  public Transform parent { get => p; set => SetParent(value, true); }
  public void SetParent(Transform np) => SetParent(np, true);
  public void SetParent(Transform np, bool worldPositionStays) {
    bool was = go.activeInHierarchy; var w = position;
    if (p != null) p.kids.Remove(this); else if (!go.asset) Host.roots.Remove(go);
    p = np;
    if (np != null) np.kids.Add(this); else if (!go.asset) Host.roots.Add(go);
    if (worldPositionStays) position = w;
    Host.Activity(go, was);
  }
  public void SetAsFirstSibling() { var l = p?.kids; if (l != null) { l.Remove(this); l.Insert(0, this); } }
  public int childCount => kids.Count;
  public Transform GetChild(int i) => kids[i];
  public Transform Find(string n) { var t = this; foreach (var s in n.Split('/')) if (t != null) t = t.kids.Find(k => k.go.name == s); return t; }
  public Transform FindChild(string n) => Find(n);
  public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
}

public class Behaviour : Component {
  bool on = true;
  public bool enabled {
    get => on;
    set { on = value; if (value) { if (awoken && go.activeInHierarchy) Host.Wake(this); } else Host.Sleep(this); }
  }
}

public class MonoBehaviour : Behaviour {
  public Coroutine StartCoroutine(IEnumerator e) {
    if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because " + name + " is inactive"); return null; }
    var c = new Coroutine { o = this }; c.s.Push(e); Host.cos.Add(c); Host.Run(c); return c;
  }
  public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; Host.cos.Remove(c); } }
  public void StopAllCoroutines() => Host.Stop(this);
}

public sealed class Coroutine {
  internal Stack<IEnumerator> s = new();
  internal Component o;
  internal object w;
  internal int f;
  internal float t;
  internal bool done;
}

public sealed class WaitForSeconds { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
}
