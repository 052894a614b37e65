/*
 * Closes the current popup; on the close when the share-tutorial key is 1, it sets the key to 2
 * and takes a screenshot, and it ends the story if its animation is running.
 */
using UnityEngine;

public class TutorialPopup : MonoBehaviour {

  public void OnClose() {
    Debug.Log("bt_close ");
    if (PlayerPrefs.HasKey("looked_tutorial_share_popup_complete") &&
             PlayerPrefs.GetInt("looked_tutorial_share_popup_complete") == 1) {
      PlayerPrefs.SetInt("looked_tutorial_share_popup_complete", 2);
      CaptureScreenShotManager.instance.CaptureScreenShot();
    }
    if(SylaRiaFramework.App.isStoryModeAnim) StoryController.instance.StoryEnd();
    Debug.Log("閉じるよ");
    GameObject.Destroy(SylaRiaFramework.App.nowPopupObj);
  }
}
