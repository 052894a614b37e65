/*
 * Watches App.storyPage each frame and, once it passes App.StoryPageMAX, clears the story
 * animation flag and calls CameraUtility.instance.BackTrans.
 */
using UnityEngine;

public class StoryManager : MonoBehaviour {

  private int page;

  void Start () {
    SylaRiaFramework.App.storyPage = 0;
    this.page = 0;
  }

  void Update () {
    if(SylaRiaFramework.App.isFinish) return;
    // UpdatePage runs only when the page changes, not on every frame.
    if(this.page == SylaRiaFramework.App.storyPage) return;
    this.page = SylaRiaFramework.App.storyPage;
    this.UpdatePage();
  }

  void UpdatePage () {
    if(SylaRiaFramework.App.StoryPageMAX < this.page) {
      SylaRiaFramework.App.isStoryModeAnim = false;
      CameraUtility.instance.BackTrans();
    }
  }
}
