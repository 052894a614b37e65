/*
 * Turns this camera off while any of the six App animation flags is set, and back on otherwise,
 * checked every frame.
 */
using UnityEngine;

public class ThreeDCameraController : MonoBehaviour {
  
  private Camera cam;

  void Start () {
    this.cam = this.GetComponent<Camera>();
  }
  
  void Update () {
    if(SylaRiaFramework.App.isNextStageAnim || SylaRiaFramework.App.isRetryStageAnim || SylaRiaFramework.App.isStoryModeAnim || SylaRiaFramework.App.isClearAnim || SylaRiaFramework.App.isGameOverAnim || SylaRiaFramework.App.isStageStartAnim) {
      this.cam.enabled = false;
    }else{
      this.cam.enabled = true;
    }
  }
}
