/*
 * Help popup: Start loads button and background sprites from a folder picked by the user's
 * language, and hides Button_2 when the "admode_wall" bind is "0". The buttons set App.naviID,
 * which GameRoot.TutorialPopups reads to start the back-floor (1) or shop (2) tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;


public class NaviPopup : MonoBehaviour
{
  void Start()
  {
    Image image;
    GameObject obj = transform.FindDeep("Button_1");
    image = obj.GetComponent<Image>();
    // The folder name is User.languageDir with "la_" removed.
    image.sprite = Resources.Load<Sprite>("Image/tutorial/tutorial_popup_" + User.languageDir.Replace("la_", "") + "/bt_tutorial1");
    obj = transform.FindDeep("Button_2");
    if (Server.GetBind("admode_wall") == "0")
    {
      obj.SetActive(false);
    }
    else
    {
      image = obj.GetComponent<Image>();
      image.sprite = Resources.Load<Sprite>("Image/tutorial/tutorial_popup_" + User.languageDir.Replace("la_", "") + "/bt_tutorial2");
    }
    obj = transform.FindDeep("bg_popup");
    SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
    sr.sprite = Resources.Load<Sprite>("Image/tutorial/tutorial_popup_" + User.languageDir.Replace("la_", "") + "/re_explain_popup01");
  }

  public void OnClickExplain01()
  {
    App.naviID = 1;
  }

  public void OnClickExplain02()
  {
    App.naviID = 2;
  }

  public void OnClose()
  {
    // Closing only destroys the popup and leaves App.naviID unchanged.
    Destroy(this.gameObject);
  }
}
