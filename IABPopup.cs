/*
 * Runs the in-app billing window: it loads a server config, then the item list, then the user's
 * purchase history, and fills the menu and history lists from them. Each request is a WWW paired
 * with a callback in requestQueue. Update handles only the head of that queue each frame, and each
 * callback queues the next request, so the steps always run as config, then items, then history.
 * The config dictionary holds the texts and switches that later steps read, so it must be loaded
 * before the lists are built. Button handlers switch panels, open detail and confirm popups, start
 * purchases through InAppBillingManager, and close the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using SylaRiaFramework;

public class IABPopup : MonoBehaviour
{
    /// <summary>
    /// Pairs a request with the callback that receives its response text; Update calls the callback
    /// only once the request completes without error.
    /// </summary>
    public struct RequestData
    {
        public WWW www;
        public Action<string> action;
    }
    /// <summary>
    /// One purchasable menu row: the server item id passed to InAppBillingManager.OnBuy, plus the
    /// title and description shown in the popups.
    /// </summary>
    public struct ItemInfo
    {
        public string id;
        public string title;
        public string disp;
    }

    private readonly string URL_ITEM_PAYMENT_INFO = "https://iab.example/api/item_payment_info.php";
    private readonly string URL_USER_PAYMENT_INFO = "https://iab.example/api/user_payment_info.php";
    private readonly string URL_BUY = "https://iab.example/api/buy.php";
    private readonly string URL_VERIFY_RECEIPT = "https://iab.example/api/verify_receipt.php";
    private readonly string URL_CONFIG = "https://iab.example/api/default_config.php";
    private readonly string URL_DISP_1 = "https://iab.example/api/disp_1.php";
    private readonly string URL_DISP_2 = "https://iab.example/api/disp_2.php";
    private readonly string URL_DISP_3 = "https://iab.example/api/disp_3.php";
    private readonly string URL_DISP_MENU = "https://iab.example/api/disp_menu.php";

    [SerializeField] public Image uiImage_Coin;
    [SerializeField] public Text uiText_Coin;
    [SerializeField] public Text uiText_IAB_DISP;

    [SerializeField] public GameObject Contents_Menu;
    [SerializeField] public GameObject Menu_Item;
    [SerializeField] public GameObject Contents_History;
    [SerializeField] public GameObject History_Item;
    [SerializeField] public GameObject Contents_Disp;
    [SerializeField] public Text uiText_Disp;

    [SerializeField] public GameObject Bt_Menu;
    [SerializeField] public GameObject Bt_History;
    [SerializeField] public GameObject Bt_Restore;
    [SerializeField] public GameObject Bt_Disp_1;
    [SerializeField] public GameObject Bt_Disp_2;
    [SerializeField] public GameObject Bt_UsageStatus;

    [SerializeField] public GameObject Item_Detail_Popup;

    [SerializeField] public WebViewUtil WV_Contents_Disp;

    [SerializeField] public GameObject SelectPopup;
    [SerializeField] public GameObject Bt_SelectPopup;
    [SerializeField] public GameObject Bt_Next;

    /// <summary>
    /// Window object that was current before this one opened; _Init saves it and Action_Close puts
    /// it back into App.nowWindowObj.
    /// </summary>
    private GameObject backupNowWindowObj;

    /// <summary>
    /// Value of InAppBillingManager.instance.ikinariIABMode seen in the previous Update, used to
    /// detect the frame it turns from true to false.
    /// </summary>
    bool oldIkinariIABMode = false;

    /// <summary>
    /// Filled once by DidConfig; most UI texts and flags are read from it with the indexer, so a
    /// key missing from the reply throws KeyNotFoundException.
    /// </summary>
    Dictionary<string, string> config = new Dictionary<string, string>();
    /// <summary>
    /// First-in, first-out list of pending requests; each WWW starts when constructed, but
    /// callbacks run strictly in queue order, one per frame at most.
    /// </summary>
    List<RequestData> requestQueue = new List<RequestData>();
    /// <summary>
    /// Keyed by the row number in the menu (1, 2, ...), counted only over enabled items, matching
    /// the Bt_Item_N button names.
    /// </summary>
    Dictionary<int, ItemInfo> itemInfo = new Dictionary<int, ItemInfo>();

    /// <summary>
    /// Queues a POST of the game, store and device id, encoded into one data field, to fetch this
    /// user's purchase history; DidUserInfo handles the reply.
    /// </summary>
    private void GetUserInfo()
    {
        WWWForm form = new WWWForm();

        form.AddField("public_key", "");
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("game", "" + IDManager.gamecode);
        dict.Add("store", "" + IDManager.platform);
        dict.Add("uid", SystemInfo.deviceUniqueIdentifier);

        form.AddField("data", EncryptUtility.EncodePayload(dict));

        var req = new RequestData();
        req.www = new WWW(URL_USER_PAYMENT_INFO, form);
        req.action = DidUserInfo;
        requestQueue.Add(req);
    }

    void DidUserInfo(string text)
    {
        // The reply is expected to decode to a list of row dictionaries; anything else keeps the
        // current history rows and only hides the loading indicator.
        var param = EncryptUtility.DecodePayload(text) as List<object>;
        if (param == null)
        {
            IndicatorManager.instance.Hide(gameObject);
            return;
        }

        int no = 1;
        // Removes the previous rows but keeps the History_Item template, which is cloned for each
        // new row.
        foreach (Transform child in Contents_History.FindDeep("Contents_History", true).transform)
        {
            if (child.gameObject == History_Item)
            {
                continue;
            }
            Destroy(child.gameObject);
        }

        foreach (var info in param)
        {
            var dict = info as Dictionary<string, object>;

            GameObject btn = Instantiate(History_Item);
            btn.SetActive(true);
            btn.transform.SetParent(Contents_History.FindDeep("Contents_History", true).transform);
            // Each new row is moved to the top, so rows appear in reverse of the server's order:
            // rows A, B, C are shown as C, B, A.
            btn.transform.SetAsFirstSibling();
            btn.name = "Bt_Item_" + no;

            Text title = btn.FindDeep("Text_Title", true).GetComponent<Text>();
            // Titles and prices come from InAppBillingManager.instance.itemInfo, keyed by the
            // server item id, not from this class's row-number itemInfo; unknown ids get empty
            // texts.
            var item_id = dict["data_item_id"].ToString();
            if (InAppBillingManager.instance.itemInfo.ContainsKey(item_id))
            {
                title.text = InAppBillingManager.instance.itemInfo[item_id].title;
            }
            else
            {
                title.text = "";
            }
            Text cost = btn.FindDeep("Text_Cost", true).GetComponent<Text>();
            if (InAppBillingManager.instance.itemInfo.ContainsKey(item_id))
            {
                // Payment type "1" uses the ui_text_cost_type1 format and any other value
                // ui_text_cost_type2, each filled with the price as {0}.
                if (InAppBillingManager.instance.itemInfo[item_id].paymentType == "1")
                {
                    cost.text = string.Format(config["ui_text_cost_type1"], InAppBillingManager.instance.itemInfo[item_id].price);
                }
                else
                {
                    cost.text = string.Format(config["ui_text_cost_type2"], InAppBillingManager.instance.itemInfo[item_id].price);
                }
            }
            else
            {
                cost.text = "";
            }
            Text status = btn.FindDeep("Text_Status", true).GetComponent<Text>();


            // history_level selects the status text: "0" blank, "1" a label mapped from the
            // payment status code, "2" the raw code; any other value leaves the template's text.
            if (config["history_level"] == "0")
            {
                status.text = "";
            }
            else if (config["history_level"] == "1")
            {
                // Code "0" means in progress, "20000" success for a type "1" item or ongoing for a
                // type "2" item, "40021" and "40010_iOS21006" expired, and anything else failed.
                switch (dict["data_payment_status"].ToString())
                {
                    case "0":
                        status.text = "処理中";
                        break;
                    // For an unknown item or another payment type, the status text keeps whatever
                    // the template had.
                    case "20000":
                        Debug.Log(item_id);
                        if (InAppBillingManager.instance.itemInfo.ContainsKey(item_id))
                        {
                            if (InAppBillingManager.instance.itemInfo[item_id].paymentType == "1")
                            {
                                status.text = "成功";
                            }
                            if (InAppBillingManager.instance.itemInfo[item_id].paymentType == "2")
                            {
                                status.text = "継続中";
                            }
                        }
                        break;
                    case "40021":
                    case "40010_iOS21006":
                        status.text = "期限切れ";
                        break;
                    default:
                        status.text = "失敗";
                        break;
                }
            }
            else if (config["history_level"] == "2")
            {
                status.text = dict["data_payment_status"].ToString();
            }
            // A null or all-zero expiry counts as none; otherwise the date and time are appended
            // on separate lines, because the space between them becomes a newline.
            if (dict["data_expire_date"] != null && dict["data_expire_date"].ToString() != "0000-00-00 00:00:00")
            {
                status.text += "\n" + dict["data_expire_date"].ToString().Replace(" ", "\n");
            }


            no++;
        }

        // Last step of the load chain started in _Init, so the indicator shown there is hidden
        // here.
        IndicatorManager.instance.Hide(gameObject);
    }

    void DidDisp(string text)
    {
        uiText_Disp.text = text;
    }

    /// <summary>
    /// Queues a GET of the config, with language, game code and platform encoded into the data
    /// query parameter; DidConfig parses the reply.
    /// </summary>
    void GetConfig()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("la", User.languageDir);
        dict.Add("code", "" + IDManager.gamecode);
        dict.Add("platform", IDManager.platformName);

        var req = new RequestData();
        req.www = new WWW(URL_CONFIG + "?data=" + EncryptUtility.EncodePayload(dict));
        req.action = DidConfig;
        requestQueue.Add(req);
    }

    void DidConfig(string text)
    {
        // The reply is plain text with one key,value pair per line; carriage returns are dropped
        // so CRLF and LF line endings both work.
        string[] lines = text.Replace("\r", "").Split("\n"[0]);
        foreach (var line in lines)
        {
            // Only the first two comma fields are used, so a value containing a comma is cut
            // there; lines with no comma, such as blank ones, are skipped.
            string[] p = line.Split(","[0]);
            if (p.Length < 2)
            {
                continue;
            }
            // Each backslash in a value becomes a line break, so a\b shows as two lines; a key
            // repeated in the reply makes Dictionary.Add throw.
            config.Add(p[0], p[1].Replace(@"\", Environment.NewLine));
        }

        uiImage_Coin.enabled = config["enable_ui_image_coin"] == "1";
        // ui_text_coin is a format string with {0} for the chip count; Update refreshes it every
        // frame after this.
        uiText_Coin.text = String.Format(config["ui_text_coin"], User.chip);
        uiText_IAB_DISP.text = config["ui_text_iab_disp"];

        Bt_Menu.SetActive(config["enable_bt_menu"] == "1");
        Bt_History.SetActive(config["enable_bt_history"] == "1");
        Bt_Restore.SetActive(config["enable_bt_restore"] == "1");
        Bt_UsageStatus.SetActive(config["enable_bt_usage_status"] == "1");
        var buttonText = Bt_Menu.FindDeep("Text", false).GetComponent<Text>();
        buttonText.text = config["ui_bt_menu_text"];
        buttonText = Bt_UsageStatus.FindDeep("Text", false).GetComponent<Text>();
        buttonText.text = config["ui_bt_usage_status_text"];
        buttonText = Bt_History.FindDeep("Text", false).GetComponent<Text>();
        buttonText.text = config["ui_bt_history_text"];
        buttonText = Bt_Restore.FindDeep("Text", false).GetComponent<Text>();
        buttonText.text = config["ui_bt_restore_text"];
        buttonText = Bt_Disp_1.FindDeep("Text", false).GetComponent<Text>();
        buttonText.text = config["ui_bt_disp1_text"];

        // The row templates are hidden so only their clones show.
        Menu_Item.SetActive(false);
        History_Item.SetActive(false);

        // Bt_Next may be left unassigned, in which case the show_bt_next_in_title setting is
        // ignored.
        if (Bt_Next != null)
        {
            if (config["show_bt_next_in_title"] == "1")
            {
                Bt_Next.SetActive(true);
                var nextText = Bt_Next.FindDeep("Text", false).GetComponent<Text>();
                nextText.text = config["ui_bt_next_in_title_text"];
            }
            else
            {
                Bt_Next.SetActive(false);
            }
        }

        // The item list is requested only after config exists, because the menu rows read their
        // cost and detail texts from it.
        GetPurchaseInfo();
    }

    /// <summary>
    /// Queues a POST of game and store to fetch the item list; DidPurchaseInfo builds the menu from
    /// it.
    /// </summary>
    private void GetPurchaseInfo()
    {
        WWWForm form = new WWWForm();
        form.AddField("public_key", "");
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("game", "" + IDManager.gamecode);
        dict.Add("store", "" + IDManager.platform);
        form.AddField("data", EncryptUtility.EncodePayload(dict));

        var req = new RequestData();
        req.www = new WWW(URL_ITEM_PAYMENT_INFO, form);
        req.action = DidPurchaseInfo;
        requestQueue.Add(req);
    }

    void DidPurchaseInfo(string text)
    {
        // If the reply doesn't decode to a list, the menu is left as is, but the history is still
        // requested so the chain reaches DidUserInfo and hides the indicator.
        var param = EncryptUtility.DecodePayload(text) as List<object>;
        if (param == null)
        {
            GetUserInfo();
            return;
        }

        int no = 1;
        // Row numbers restart at 1 and the map is replaced, so numbers from an earlier load, such
        // as before a Restore, don't survive.
        itemInfo = new Dictionary<int, ItemInfo>();
        foreach (Transform child in Contents_Menu.FindDeep("Contents_Menu", true).transform)
        {
            if (child.gameObject == Menu_Item)
            {
                continue;
            }
            Destroy(child.gameObject);
        }

        // This loop variable shadows the itemInfo field, which is why the field is written through
        // this.itemInfo below.
        foreach (var itemInfo in param)
        {
            var dict = itemInfo as Dictionary<string, object>;

            // Disabled items get no row and no number: with items A, B (disabled), C, the rows are
            // Bt_Item_1 for A and Bt_Item_2 for C.
            if (dict["data_enable"].ToString() == "0")
            {
                continue;
            }


            GameObject btn = Instantiate(Menu_Item);
            btn.SetActive(true);
            btn.transform.SetParent(Contents_Menu.FindDeep("Contents_Menu", true).transform);
            // This name carries the number used as the itemInfo key; the Action_ handlers pass the
            // clicked object's or its parent's name to ButtonUtility.GetID to find it again.
            btn.name = "Bt_Item_" + no;

            Button Bt_Buy = btn.FindDeep("Bt_Buy", true).GetComponent<Button>();
            Bt_Buy.enabled = true;
            Text itemTitle = btn.FindDeep("Text_Title", true).GetComponent<Text>();
            itemTitle.text = dict["data_item_name"].ToString();


            Text cost = btn.FindDeep("Text_Cost", true).GetComponent<Text>();
            if (dict["data_payment_type"].ToString() == "1")
            {
                cost.text = string.Format(config["ui_text_cost_type1"], dict["data_price"].ToString());
            }
            else
            {
                cost.text = string.Format(config["ui_text_cost_type2"], dict["data_price"].ToString());
            }

            Text detail = btn.FindDeep("Text_Detail", true).GetComponent<Text>();
            detail.text = config["ui_bt_detail_text"];

            Image img = btn.FindDeep("Bt_Detail", true).GetComponent<Image>();
            // An empty ui_bt_detail_text hides the detail button's image as well as its label.
            img.enabled = config["ui_bt_detail_text"] != "";

            ItemInfo item;
            item.id = dict["data_item_id"].ToString();
            item.title = dict["data_item_name"].ToString();
            item.disp = dict["data_item_disp"].ToString();
            this.itemInfo.Add(no, item);

            no++;
        }

        // History is requested only after the menu is built, keeping the request order fixed.
        GetUserInfo();
    }

    public void Start()
    {
        StartCoroutine(_Init());
    }

    /// <summary>
    /// Waits a frame at a time until InAppBillingManager exists, since Update and the handlers read
    /// it.
    /// </summary>
    IEnumerator _Init()
    {
        while (InAppBillingManager.instance == null)
        {
            yield return null;
        }

        IndicatorManager.instance.Show(gameObject);
        GetConfig();
        // The menu panel is shown at once while the lists load behind the indicator.
        Action_OpenMenu();

        backupNowWindowObj = App.nowWindowObj;
        App.nowWindowObj = gameObject;
    }

    /// <summary>
    /// Loads the Main scene, moves the camera tagged MainCamera to a fixed position and deactivates
    /// this window, which also stops its Update.
    /// </summary>
    private void TransMainScene ()
    {
        Application.LoadLevel("Main");
        Camera cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        cam.transform.position = new Vector3(5520, -8300, -15);

        gameObject.SetActive(false);
    }

    public void Update()
    {
        if (InAppBillingManager.instance == null)
        {
            return;
        }

        // Fires only on the frame ikinariIABMode changes from true to false and
        // ButtonUtility.IsFirstTap() is also true in that frame; since the old value is updated
        // right after, a tap on a later frame does not trigger it.
        if (InAppBillingManager.instance.ikinariIABMode == false && oldIkinariIABMode == true && ButtonUtility.IsFirstTap())
        {
            TransMainScene();
        }

        oldIkinariIABMode = InAppBillingManager.instance.ikinariIABMode;

        // Guarded because the first frames run before DidConfig has filled config.
        if (config != null && config.ContainsKey("ui_text_coin"))
        {
            uiText_Coin.text = String.Format(config["ui_text_coin"], User.chip);
        }

        if (requestQueue.Count == 0)
        {
            return;
        }


        // Only the head request is checked; later ones wait even if already finished, so callbacks
        // keep queue order.
        var req = requestQueue[0];
        // A failed request is logged and dropped without running its callback, so the load steps
        // it would have queued are not started.
        if (req.www.error != null)
        {
            Debug.Log(req.www.url);
            Debug.LogError(req.www.error);
            req.www.Dispose();
            requestQueue.RemoveAt(0);
            return;
        }
        // While still loading, the request stays at the head and is checked again next frame.
        if (req.www.isDone)
        {
            Debug.Log(req.www.text);
            if (req.action != null)
            {
                req.action(req.www.text);
            }
            req.www.Dispose();
            requestQueue.RemoveAt(0);
            return;
        }
    }

    /// <summary>
    /// Shows the item menu panel and hides the others; no data is reloaded.
    /// </summary>
    public void Action_OpenMenu()
    {
        WV_Contents_Disp.Hide();

        Contents_Menu.SetActive(true);
        Contents_History.SetActive(false);
        Contents_Disp.SetActive(false);
    }

    /// <summary>
    /// Shows the history panel and queues a fresh history request each time it opens.
    /// </summary>
    public void Action_OpenHistory()
    {
        WV_Contents_Disp.Hide();

        Contents_Menu.SetActive(false);
        Contents_History.SetActive(true);
        Contents_Disp.SetActive(false);

        GetUserInfo();
    }

    /// <summary>
    /// After the manager's restore and receipt-verification calls, refetches the item list, which
    /// in turn refetches the history.
    /// </summary>
    public void Action_Restore()
    {
        InAppBillingManager.instance.Restore();
        InAppBillingManager.instance.VerifyReceipt();
        GetPurchaseInfo();
    }

    /// <summary>
    /// Closes any open popup, shows the display panel and loads URL_DISP_MENU into the web view
    /// with language, game code and platform encoded in the query.
    /// </summary>
    public void Action_Disp1()
    {
        Item_Detail_Popup.SetActive(false);
        SelectPopup.SetActive(false);

        Contents_Menu.SetActive(false);
        Contents_History.SetActive(false);
        Contents_Disp.SetActive(true);

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("la", User.languageDir);
        dict.Add("code", "" + IDManager.gamecode);
        dict.Add("platform", IDManager.platformName);
        WV_Contents_Disp.SetURL(URL_DISP_MENU + "?data=" + EncryptUtility.EncodePayload(dict));
    }
    /// <summary>
    /// Same steps as Action_Disp1, but loads URL_DISP_2.
    /// </summary>
    public void Action_Disp2()
    {
        Item_Detail_Popup.SetActive(false);
        SelectPopup.SetActive(false);

        Contents_Menu.SetActive(false);
        Contents_History.SetActive(false);
        Contents_Disp.SetActive(true);

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("la", User.languageDir);
        dict.Add("code", "" + IDManager.gamecode);
        dict.Add("platform", IDManager.platformName);
        WV_Contents_Disp.SetURL(URL_DISP_2 + "?data=" + EncryptUtility.EncodePayload(dict));
    }
    /// <summary>
    /// Same steps as Action_Disp1, but loads URL_DISP_3.
    /// </summary>
    public void Action_Disp3()
    {
        Item_Detail_Popup.SetActive(false);
        SelectPopup.SetActive(false);

        Contents_Menu.SetActive(false);
        Contents_History.SetActive(false);
        Contents_Disp.SetActive(true);

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("la", User.languageDir);
        dict.Add("code", "" + IDManager.gamecode);
        dict.Add("platform", IDManager.platformName);
        WV_Contents_Disp.SetURL(URL_DISP_3 + "?data=" + EncryptUtility.EncodePayload(dict));
    }

    /// <summary>
    /// The clicked button's own name (a Bt_Item_N row button, or the name copied onto
    /// Bt_SelectPopup) gives N, the itemInfo key whose server id is bought; a number not in
    /// itemInfo throws KeyNotFoundException.
    /// </summary>
    public void Action_Buy(string message)
    {
        var id = ButtonUtility.GetID(ButtonUtility.GetObj(message).name);
        InAppBillingManager.instance.OnBuy(itemInfo[id].id);
    }

    /// <summary>
    /// Reuses the item detail popup with a blank title and the usage text that
    /// iabConfig.GetTextUsage builds from config.
    /// </summary>
    public void Action_OpenUsageStatus()
    {
        WV_Contents_Disp.Hide();

        Item_Detail_Popup.SetActive(true);
        Text itemTitle = Item_Detail_Popup.FindDeep("Text_Title", false).GetComponent<Text>();
        itemTitle.text = "";
        Text itemDisp = Item_Detail_Popup.FindDeep("Text_Detail", false).GetComponent<Text>();
        itemDisp.text = InAppBillingManager.instance.iabConfig.GetTextUsage(config);
    }

    /// <summary>
    /// The clicked button's parent is the menu row, whose name gives the itemInfo key.
    /// </summary>
    public void Action_OpenItemDetail(string message)
    {
        var id = ButtonUtility.GetID(ButtonUtility.GetParentObj(message).name);

        Item_Detail_Popup.SetActive(true);
        Text itemTitle = Item_Detail_Popup.FindDeep("Text_Title", false).GetComponent<Text>();
        itemTitle.text = itemInfo[id].title;
        Text itemDisp = Item_Detail_Popup.FindDeep("Text_Detail", false).GetComponent<Text>();
        itemDisp.text = itemInfo[id].disp;
    }

    /// <summary>
    /// Hides whichever popup contains the clicked button.
    /// </summary>
    public void Action_CloseItemDetail(string message)
    {
        var obj = ButtonUtility.GetParentObj(message);
        obj.SetActive(false);
    }

    public void Action_OpenSelectPopup(string message)
    {
        var id = ButtonUtility.GetID(ButtonUtility.GetParentObj(message).name);

        SelectPopup.SetActive(true);
        Text itemTitle = SelectPopup.FindDeep("Text_Title", false).GetComponent<Text>();
        itemTitle.text = itemInfo[id].title;
        Text itemDisp = SelectPopup.FindDeep("Text_Detail", false).GetComponent<Text>();
        itemDisp.text = itemInfo[id].disp;
        Text itemAnnotation = SelectPopup.FindDeep("Text_Annotation", false).GetComponent<Text>();
        itemAnnotation.text = config["buy_annotation"];
        // Copies the row name onto the popup's buy button, so a handler reading that button's own
        // name, as Action_Buy does, resolves to the same item.
        Bt_SelectPopup.name = ButtonUtility.GetParentObj(message).name;
        Text buyText = SelectPopup.FindDeep("Text_Buy", false).GetComponent<Text>();
        buyText.text = config["ui_bt_buy_text"];
        Text ruleText = SelectPopup.FindDeep("Text_Rule", false).GetComponent<Text>();
        ruleText.text = config["ui_bt_rule_text"];
    }

    /// <summary>
    /// Restores the window saved in _Init as current before this window is destroyed.
    /// </summary>
    public void Action_Close()
    {
        App.nowWindowObj = backupNowWindowObj;
        // Requests still queued are released with the window.
        foreach (var req in requestQueue)
        {
            req.www.Dispose();
        }
        requestQueue.Clear();
        Destroy(gameObject);
    }

    /// <summary>
    /// Clears ikinariIABMode first, then goes to Main the same way as the tap path in Update.
    /// </summary>
    public void Action_SkipClose()
    {
        InAppBillingManager.instance.ikinariIABMode = false;
        TransMainScene();
    }

}
