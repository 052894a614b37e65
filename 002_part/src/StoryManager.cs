using UnityEngine;

public class StoryManager : MonoBehaviour {

  private int page;

  public StoryManager () {
  }

  void Start () {
    GoodPlaceFramework.App.storyPage = 0;
    this.page = 0;
  }

  void Update () {
    if(GoodPlaceFramework.App.isFinish) return;
    // Only reacts when App.storyPage changes, so UpdatePage runs once per page turn rather than
    // every frame.
    if(this.page == GoodPlaceFramework.App.storyPage) return;
    this.page = GoodPlaceFramework.App.storyPage;
    this.UpdatePage();
  }

  void UpdatePage () {
    // Passing StoryPageMAX ends the story animation and restores the camera; page equal to the max
    // still counts as in the story.
    if(GoodPlaceFramework.App.StoryPageMAX < this.page) {
      GoodPlaceFramework.App.isStoryModeAnim = false;
      CameraUtility.instance.BackTrans();
    }
  }
}
