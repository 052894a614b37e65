/*
 * Keeps one loading object alive across scenes that downloads resource zips split into numbered
 * slices, unpacks them and shows the progress. LoadProcess waits for App.isInit, then for each
 * name reads the slice count through LoadSlice. It asks ServerManager for slices in two passes,
 * counting splitcounter down and waiting while ServerManager.status is 1, and unzips unless status
 * is 2. Clearing App.isLoadingAnim at the end is what GameRoot.Init waits for.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SylaRiaFramework;

public class LoadingScene : MonoBehaviour
{
  /// <summary>
  /// The first instance survives scene loads, and any later copy destroys itself in Start.
  /// </summary>
  public static LoadingScene instance = null;

  SpriteRenderer sr;
  private string nowloadFile = string.Empty;
  private Rect rect;
  SpriteRenderer progressBar;
  Text showDownloadZIPText;
  Text annotationText;
  string[] animationFile;
  string[] screenshot;
  string[,] sharemes;

  int[,] splitcnt;//スプリッター

  /// <summary>
  /// Slices still to request, counting down from splitMAX.
  /// </summary>
  int splitcounter = 0;
  /// <summary>
  /// Slices accepted during the first pass. They are left out of the progress label's count.
  /// </summary>
  int alreadyLoading = 0;

  int splitMAX;

  void Start()
  {
    if (instance != null)
    {
      Destroy(this.gameObject);
      return;
    }
    else
    {
      instance = this;
      DontDestroyOnLoad(this.gameObject);
    }

    showDownloadZIPText = transform.FindDeep("ShowDownloadZIP").GetComponent<Text>();
    annotationText = transform.FindDeep("Annotation").GetComponent<Text>();
    annotationText.text = App.GetLang("download_annotation");

    // Cleared here and set again by LoadSlice when a slice count is read.
    App.isLoadingAnim = false;
    StartCoroutine(LoadProcess(new string[] { "se", "icon", "item_popup" }));
  }

  /// <summary>
  /// If slice.txt fails to load, splitMAX stays at the 0 that LoadProcess set, so neither download
  /// loop runs for that file.
  /// </summary>
  IEnumerator LoadSlice()
  {
    using (var www = new WWW(Server.APP_ROOT + "/zip/" + nowloadFile + "/slice.txt"))
    {
      yield return www;
      if (www.error != null)
      {
        Debug.Log(www.error + " " + Server.APP_ROOT + "/zip/" + nowloadFile + "/slice.txt");
      }
      else
      {
        int.TryParse(www.text, out splitMAX);
        splitcounter = splitMAX;
        App.isLoadingAnim = true;
      }
    }
  }

  void DispGage()
  {
    // For example, a progress of 0.5 gives 350/100 + 1 = 4 lit hearts, and a progress of 1 gives
    // 8.
    int heartOnNum = (int)(ServerManager.instance.progress * 700) / 100 + 1;
    for (int counter = 1; counter <= 8; counter++)
    {
      if (counter > heartOnNum)
      {
        transform.FindDeep("load_gageheart" + counter).GetComponent<Renderer>().enabled = false;
      }
      else
      {
        transform.FindDeep("load_gageheart" + counter).GetComponent<Renderer>().enabled = true;
      }
    }
  }

  public IEnumerator LoadProcess(string[] zipname)
  {
    while (!App.isInit)
      yield return null;
    GameObject root = transform.FindDeep("LoadingRoot");
    if (root == null)
      root = Util.CreateGameObject("Prefab/LoadingRoot", "LoadingRoot", transform);
    for (int counter = 0; counter < zipname.Length; counter++)
    {
      splitcounter = 0;
      splitMAX = 0;
      alreadyLoading = 0;
      nowloadFile = zipname[counter];

      yield return StartCoroutine(LoadSlice());
      DispGage();

      while (ServerManager.instance.status == 1)
      {
        yield return null;
      }

      // First pass: one slice request per frame. The pass stops as soon as a request is not
      // accepted or status is not 0.
      for (int num = 0; num < splitMAX; num++)
      {
        bool isDownloaded = false;
        if (splitcounter > 0)
        {
          isDownloaded = ServerManager.instance.Download(Server.APP_ROOT + "/zip/" + nowloadFile + "/" + nowloadFile, nowloadFile, "zip", 10f, splitcounter);
          if (isDownloaded)
            splitcounter--;
        }
        DispGage();
        yield return null;

        if (ServerManager.instance.status == 0 && isDownloaded)
        {
          alreadyLoading++;
        }
        else
        {
          break;
        }
      }

      while (ServerManager.instance.status == 1)
      {
        yield return null;
      }

      // Status 2 skips the remaining slices and the unzip for this file.
      if (ServerManager.instance.status != 2)
      {
        while (splitcounter > 0)
        {
          bool isDownloaded = ServerManager.instance.Download(Server.APP_ROOT + "/zip/" + nowloadFile + "/" + nowloadFile, nowloadFile, "zip", 10f, splitcounter);
          DispGage();
          yield return null;

          if (isDownloaded)
          {
            splitcounter--;
            // For example, with splitMAX 10, 4 slices from the first pass and 2 more now,
            // splitcounter is 4, so the label shows (10-4-4)/(10-4) = "2/6". A 0 on either side is
            // shown as 1.
            int bunbo = splitMAX - alreadyLoading;
            int bunsi = splitMAX - splitcounter - alreadyLoading;
            if (bunbo == 0)
              bunbo = 1;
            if (bunsi == 0)
              bunsi = 1;

            showDownloadZIPText.text = string.Empty + bunsi + "/" + bunbo;
            yield return null;
          }
        }
        while (ServerManager.instance.status == 1)
        {
          yield return null;
        }

        Debug.Log("Unzip");
        Zipper.UnZip(Application.persistentDataPath + "/zip/" + nowloadFile + ".zip", splitMAX);
      }
    }


    App.isLoadingAnim = false;
    // The loading UI is removed only after every file is done.
    Destroy(root);
  }
}
