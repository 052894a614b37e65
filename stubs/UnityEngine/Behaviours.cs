// Plain stand-in for the Unity engine: renderers, camera, 2D colliders, animator, assets and UI components.
using System;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine {
public class Sprite : Object { }
public class TextAsset : Object { public string text; }
public class Renderer : Component { public bool enabled = true; }
public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
public struct AnimatorStateInfo { internal string s; public bool IsName(string n) => n == s || n.EndsWith("." + s); }
public class Animator : Behaviour {
  public float speed = 1;
  internal string state = "";
  public void Play(string stateName) => state = stateName;
  public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new() { s = state };
}
public class Camera : Behaviour {
  public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
  public Ray ScreenPointToRay(Vector3 p) => new(transform.position + new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, 0), new Vector3(0, 0, 1));
}
public struct Ray { public Vector3 origin, direction; public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; } }
public class Collider2D : Behaviour { }
public class BoxCollider2D : Collider2D { public Vector2 size = new(1, 1), offset; }
public struct RaycastHit2D {
  public Collider2D collider;
  public Transform transform => collider ? collider.transform : null;
  public static implicit operator bool(RaycastHit2D h) => h.collider != null;
}
public static class Physics2D {
  // Every enabled box in an active object that contains the origin; direction and distance are not used.
  public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) {
    var l = new List<RaycastHit2D>();
    foreach (var b in Object.FindObjectsOfType<BoxCollider2D>()) {
      if (!b.enabled) continue;
      var t = b.transform; Vector2 c = (Vector2)t.position + b.offset;
      if (Math.Abs(origin.x - c.x) <= Math.Abs(b.size.x * t.localScale.x) / 2 && Math.Abs(origin.y - c.y) <= Math.Abs(b.size.y * t.localScale.y) / 2) l.Add(new RaycastHit2D { collider = b });
    }
    return l.ToArray();
  }
}
[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
public enum SystemLanguage { English, Japanese, Unknown }
public static class Random { }
}
namespace UnityEngine.UI {
public class Text : MonoBehaviour { public string text = ""; }
public class Image : MonoBehaviour { public Sprite sprite; }
public class Button : MonoBehaviour { }
}
