/*
 * Scene-level helpers. CameraUtility moves the main camera onto a named scene object, records the
 * name in App.sceneName and keeps the previous name for one step back. TimePauser sets
 * Time.timeScale to 0 and stops every Animator outside chosen subtrees, then restores both on
 * Resume. CaptureScreenShotManager writes a screenshot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SylaRiaFramework;

/// <summary>
/// On the main camera: moves it between the scene objects (HomeScene, StoryModeScene, ...).
/// </summary>
public class CameraUtility : MonoBehaviour
{
  public static CameraUtility instance;
  public static float gameScreenWidth = 640, gameScreenHeight = 1136;
  string backScene = string.Empty;

  void Awake()
  {
    instance = this;
  }

  public void SceneTrans(string name)
  {
    GameObject scene = GameObject.Find(name);
    if (scene == null)
    {
      Debug.LogError("SceneTrans: no scene " + name);
      return;
    }
    // Only one step back is kept. Each call swaps the two names, so BackTrans followed by
    // BackTrans returns to the same scene.
    backScene = App.sceneName;
    App.sceneName = name;
    // z is kept, so the camera stays at its own depth.
    transform.position = new Vector3(scene.transform.position.x, scene.transform.position.y, transform.position.z);
  }

  public void BackTrans()
  {
    SceneTrans(backScene);
  }
}

public class CaptureScreenShotManager : Singleton<CaptureScreenShotManager>
{
  public void CaptureScreenShot()
  {
    Application.CaptureScreenshot("screenshot.png");
  }
}

/// <summary>
/// Stops game time and the Animators outside the kept objects; Resume restores both.
/// </summary>
public class TimePauser
{
  GameObject[] kept;
  float timeScale = 1;
  Dictionary<Animator, float> speeds = new Dictionary<Animator, float>();

  public TimePauser(GameObject[] kept)
  {
    this.kept = kept;
  }

  public void Pause()
  {
    // The scale is saved so Resume can restore a value other than 1.
    timeScale = Time.timeScale;
    Time.timeScale = 0;
    foreach (Animator animator in Object.FindObjectsOfType<Animator>())
    {
      // Animators under any kept object keep running. Kept entries that are null are skipped.
      if (kept.Any(obj => obj != null && IsUnder(animator.transform, obj.transform))) continue;
      speeds[animator] = animator.speed;
      animator.speed = 0;
    }
  }

  public void Resume()
  {
    Time.timeScale = timeScale;
    // Animators destroyed during the pause compare equal to null and are skipped.
    foreach (var pair in speeds.Where(pair => pair.Key != null)) pair.Key.speed = pair.Value;
    speeds.Clear();
  }

  static bool IsUnder(Transform t, Transform root)
  {
    for (; t != null; t = t.parent) if (t == root) return true;
    return false;
  }
}
