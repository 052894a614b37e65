/*
 * Runs the in-app purchase flow as a singleton that survives scene loads. After other managers and
 * server bindings are ready, it asks the backend for the user's past payments and the list of
 * sellable items. It then maps each enabled item to the Google and iOS stores and starts OpenIAB.
 * Once billing is supported it consumes owned purchases and verifies receipts, and a store
 * purchase is posted to the backend, whose OK reply triggers verification again; verification
 * applies item rewards and reports the applied records back. Backend calls go through
 * requestQueue, polled by Update, with WaitIn and WaitOut showing and hiding the loading indicator
 * around them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using OnePF;
using SylaRiaFramework;

public class InAppBillingManager  : MonoBehaviour
{

	public string publicKey = string.Empty;//公開鍵

	/// <summary>
	/// Pending backend requests. Update handles only the first entry, so a later request that
	/// finishes early still waits for every one queued before it.
	/// </summary>
	private List<RequestData> requestQueue = new List<RequestData>();//リクエストリスト

	//POST URL
	private readonly string URL_ITEM_PAYMENT_INFO 	= "https://iab.example/game_app/library/iab_api/item_payment_info.php";		//アイテム一覧取得
	private readonly string URL_USER_PAYMENT_INFO	= "https://iab.example/game_app/library/iab_api/user_payment_info.php";	//ユーザー受領情報取得
	private readonly string URL_BUY 					= "https://iab.example/game_app/library/iab_api/buy.php";				//購入処理
	private readonly string URL_VERIFY_RECEIPT 		= "https://iab.example/game_app/library/iab_api/verify_receipt.php";		//購入情報取得
	private readonly string URL_APP_RECEIVED 		= "https://iab.example/game_app/library/iab_api/app_received.php";		//成果反映済み確認

	/// <summary>
	/// Sellable items keyed by item ID, rebuilt by DidPurchaseInfo from enabled server records. It
	/// stays empty until that reply arrives.
	/// </summary>
	public Dictionary<string,ItemInfo> itemInfo = new Dictionary<string, ItemInfo> ();

	private Inventory _inventory;
	/// <summary>
	/// Item IDs registered with OpenIAB, used to query inventory and to consume owned purchases.
	/// </summary>
	private List <string> skuID = new List<string>();//購入可能なskuIDを格納
	/// <summary>
	/// Set true only by billingSupportedEvent. OnBuy refuses to start a purchase until then.
	/// </summary>
	private bool _isInitialized = false;


	/// <summary>
	/// Set by RewardType1 and applied on a later frame by RewardType3, once App's character arrays
	/// exist.
	/// </summary>
	private bool delaySPAutoProd;
	private bool delaySPAbility;
	/// <summary>
	/// Filled in OnBuy when the item's reward has a noah_code. It is sent with, and mixed into the
	/// sign of, the actionNoah request.
	/// </summary>
	public string noahID = string.Empty;
	/// <summary>
	/// Set from the ikinari_iab binding in _Init. It is cleared when the user already has payment
	/// records, or after any buy reply.
	/// </summary>
	public bool ikinariIABMode;
	public IABConfig iabConfig = new IABConfig();

	public static InAppBillingManager instance = null;  // これでどこからでも参照できる

	/// <summary>
	/// Restore this instance.
	/// </summary>
	public void Restore()
	{
	}


	/// 課金通信中セット
	public void WaitIn(string textLoading) 
	{
		Debug.Log(textLoading);

		// Passes a very large value while billing is in progress. WaitOut later calls the same
		// method with 1.
		if (AdManager.instance != null) {
			AdManager.instance.DeactiveInterstitial (99999f);
		}

		// The indicator keeps one entry per call with this GameObject, and WaitOut's Hide removes
		// all of them, so several WaitIn calls are cleared by one WaitOut.
		if (IndicatorManager.instance != null) {
			IndicatorManager.instance.Show(gameObject);
		}
	}

	/// 課金待機解除
	public void WaitOut () 
	{
		if (AdManager.instance != null) {
			AdManager.instance.DeactiveInterstitial (1f);
		}

		if (IndicatorManager.instance != null) {
			IndicatorManager.instance.Hide(gameObject);
		}
	}

	/// <summary>
	/// Buies the consumable.
	/// </summary>
	/// <param name="itemID">Item ID.</param>
	public void OnBuy(string itemID)
	{

		// The indicator is shown before the checks, so each early return below takes it down
		// again.
		WaitIn ("購入情報取得中...");
		Debug.Log ("OnBuy:" + itemID);

		// When the delay-check binding is "1" and the item's reward carries a noah_code, the
		// purchase is blocked until a noah ID exists; otherwise the ID is kept for RewardType1.
		if (_isInitialized && Server.GetBind("noah_id_delay_check") == "1") {//itemInfo is empty until billing is ready
			if (GetReward("noah_code", itemInfo[itemID].reward) != String.Empty) {
				if (AD_NoahManager.instance.GetNoahID () == null) {
					DialogManager.instance.ShowSubmitDialog(Server.GetBind("noah_id_delay_dialog"), (res) => {
						
					});
					IndicatorManager.instance.Hide(gameObject);
					return;
				} else {
					noahID = AD_NoahManager.instance.GetNoahID ();
				}
			}
		}

		if (!_isInitialized) {//初期化されていない場合
			WaitOut ();
			Debug.Log ("初期化が完了していません.");
			return;
		} else {
			// The result arrives later through purchaseSucceededEvent or purchaseFailedEvent.
			OpenIAB.purchaseProduct(itemID, string.Empty);//購入処理
		}
	}


	/// <summary>
	/// Gets the purchase info.
	/// </summary>
	public void GetPurchaseInfo()
	{
		//ディクショナリ設定(public_keyのみPOSTとして送る)
		WWWForm form = new WWWForm();
		// Only an empty public_key goes as a plain field. game and store travel inside the encoded
		// data payload.
		form.AddField("public_key", string.Empty);

		//ディクショナリ設定
		Dictionary<string,string> requestData = new Dictionary<string,string> ();
		requestData.Add ("game"			, ""+IDManager.gamecode);
		requestData.Add ("store"		, ""+IDManager.platform);
		form.AddField ("data",EncryptUtility.EncodePayload(requestData));

		//リクエストデータに格納
		RequestData tmp;
		tmp = new RequestData();
		// A WWW request starts when it is constructed. Update passes its text to DidPurchaseInfo
		// when it is done.
		tmp.www = new WWW(URL_ITEM_PAYMENT_INFO, form);
		tmp.action = DidPurchaseInfo;
		requestQueue.Add(tmp);

		WaitIn ("課金アイテム情報取得中");
	}

	/// <summary>
	/// Verifies the receipt.
	/// </summary>
	public void VerifyReceipt()
	{

		//ディクショナリ設定(public_keyのみPOSTとして送る)
		WWWForm form = new WWWForm();
		form.AddField("public_key", string.Empty);

		//ディクショナリ設定
		Dictionary<string,string> requestData = new Dictionary<string,string> ();
		requestData.Add ("game"			, ""+IDManager.gamecode);
		requestData.Add ("store"		, ""+IDManager.platform);
		// Unlike GetPurchaseInfo, this payload carries the device identifier. DidVerifyRceipt
		// reads the reply as a list of payment records.
		requestData.Add ("uid"			, SystemInfo.deviceUniqueIdentifier);
		form.AddField ("data",EncryptUtility.EncodePayload(requestData));

		//リクエストデータに格納
		RequestData tmp;
		tmp = new RequestData();
		tmp.www = new WWW(URL_VERIFY_RECEIPT, form);
		tmp.action = DidVerifyRceipt;
		requestQueue.Add(tmp);

		WaitIn ("Downloading...");
	}

	public void Start()
	{
		// A duplicate instance destroys its own GameObject before _Init starts, so only the first
		// instance runs billing.
		if (instance != null) {
			Destroy(gameObject);
			return;
		} else {
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		StartCoroutine(_Init());
		gameObject.name = GetType().ToString();
	}

	public void Update(){

		// Deferred SP rewards are checked every frame, even when the queue is empty.
		RewardType3 ();

		if (requestQueue.Count==0) {
			return;
		}

		//処理実行
		RequestData requestData = requestQueue [0];
		// A failed request is dropped without calling its action, so the chain stops there; for
		// example, a failed buy request never leads to VerifyReceipt.
		if (requestData.www.error != null) {//エラーがあった場合
			WaitOut();
			Debug.LogError (requestData.www.error);
			requestData.www.Dispose ();
			requestQueue.RemoveAt (0);
			return;
		}

		if (requestData.www.isDone) {
			// The indicator is hidden before the action runs, because actions such as
			// DidVerifyRceipt may queue a new request and call WaitIn again.
			WaitOut();
			if (requestData.action != null) {
				requestData.action (requestData.www.text);
			}
			requestData.www.Dispose ();
			requestQueue.RemoveAt (0);
			return;
		}
	}

	/// <summary>
	/// Returns the string form of one key in a reward JSON object, or empty when the JSON is not an
	/// object or lacks the key; for example, {"chip":50} with key chip gives "50".
	/// </summary>
	private string GetReward(string key, string rewardJSON){

		Dictionary<string,object> reward = MiniJSON.Json.Deserialize (rewardJSON) as Dictionary<string, object>;
		if (reward == null) {
			return string.Empty;
		}

		if (reward.ContainsKey (key)) {
			return reward [key].ToString ();
		} else {
			return string.Empty;
		}
	}

	/// <summary>
	/// Applies the one-time part of a reward, called only for payments not yet marked received. It
	/// grants chips, forwards the code and noah_code, and flags SP unlocks for RewardType3.
	/// </summary>
	private void RewardType1(string raw){

		Dictionary<string,object> reward = MiniJSON.Json.Deserialize (raw) as Dictionary<string, object>;
		if (reward == null) {
			Debug.LogError ("Failed Reward To Json ");
			return;
		}

		if (reward.ContainsKey ("chip")) {
			int chip = 0;
			// A non-numeric chip value leaves chip at 0, and 0 is still sent to ChipAPI.
			int.TryParse(reward ["chip"].ToString (), out chip);
			ServerManager.instance.ChipAPI ("iab", chip, (res) => {
				
			});
		}
		if (reward.ContainsKey ("code")) {
			Debug.Log (reward ["code"].ToString ());
			AD_IGAWorks.instance.FirstTimeExperience (reward ["code"].ToString ());
		}
		if (reward.ContainsKey ("noah_code")) {
			Debug.Log (reward ["noah_code"].ToString ());
			WWWForm form = new WWWForm ();
			form.AddField ("game", ""+IDManager.gamecode);
			form.AddField ("store", ""+IDManager.platform);
			form.AddField ("uid", SystemInfo.deviceUniqueIdentifier);
			form.AddField ("code", reward ["noah_code"].ToString ());
			// The sign is SHA1 over MD5(device id), the noah code, noahID, a number from gamecode
			// and platform, and a fixed suffix; for example, gamecode 3 and platform 2 give
			// 3*2*777 = 4662, and 4662 % 100 = 62.
			form.AddField ("sign", EncryptUtility.EncryptSHA1 (EncryptUtility.EncryptMD5 (SystemInfo.deviceUniqueIdentifier) + reward ["noah_code"].ToString () + noahID + (IDManager.gamecode * IDManager.platform * 777 % 100) + "SIGN_SALT_PLACEHOLDER"));
			form.AddField ("noah_id", noahID);

			RequestData tmp;
			tmp = new RequestData ();
			Debug.Log (SylaRiaFramework.Server.APP_ROOT + "actionNoah.php");
			// This request has no action, so Update only disposes it when it is done.
			tmp.www = new WWW (SylaRiaFramework.Server.APP_ROOT + "/actionNoah.php", form);
			tmp.action = null;
			requestQueue.Add (tmp);
		}

		// Only flags are set here, because applying them needs App's character data, which
		// RewardType3 waits for.
		if (reward.ContainsKey ("enable_sp_autoprod")) {
			delaySPAutoProd = true;
		}

		if (reward.ContainsKey ("enable_sp_ability")) {
			delaySPAbility = true;
		}
	}

	/// <summary>
	/// Applies deferred SP unlocks once App.charaNum and App.charaSpeed exist. Each flag is cleared
	/// before it is applied, so each unlock runs once.
	/// </summary>
	private void RewardType3(){

		if (App.charaNum == null || App.charaSpeed == null) {
			return;
		}

		if (delaySPAutoProd) {
			
			delaySPAutoProd = false;

			App.enableSPAutoProd = true;
			// The SP unit is the last character slot; with 10 slots that is index 9. It gets count
			// 1, and its speed is recomputed from the CSV SPEED column.
			int lastCharaID = App.charaNum.Length - 1;
			App.charaNum [lastCharaID] = 1;
			double speed = 0;
			// A CSV value that does not parse leaves speed at 0.
			double.TryParse (App.chara [lastCharaID] [(int)CHARA_CSV.SPEED], out speed);
			App.charaSpeed[lastCharaID] = Calc.GetCharaDamage (lastCharaID, App.charaNum [lastCharaID], speed);
			App.isUpdatedCharaSpeed = false;
		}

		if (delaySPAbility) {
			delaySPAbility = false;
			App.enableSPAbility = true;
			// Grants one SP attack item, selects it and resets its timer.
			App.itemNum [(int)ItemKind.SPAttack] = 1;
			App.spAttackID = (int)ItemKind.SPAttack;
			App.spAttackTimer = 0f;
		}
	}

	/// <summary>
	/// Rewards the type2.
	/// </summary>
	/// <param name="raw">Raw.</param>
	private void RewardType2(string raw){

		Dictionary<string,object> reward = MiniJSON.Json.Deserialize (raw) as Dictionary<string, object>;
		if (reward == null) {
			Debug.LogError ("Failed Reward To Json ");
			return;
		}

		if (reward.ContainsKey ("no_ad")) {
			if (AdManager.instance != null) {
				AdManager.instance.noAD = true;
			}
		}

		// exp is reused for tap_up. A failed parse sets it to 0, and that 0 is stored.
		double exp = 0;
		if (reward.ContainsKey ("exp_up")) {
			double.TryParse (reward ["exp_up"].ToString (), out exp);
			App.expUP = exp;
		}
		if (reward.ContainsKey ("tap_up")) {
			double.TryParse (reward ["tap_up"].ToString (), out exp);
			App.tapUP = exp;
		}
		if (reward.ContainsKey ("auto_tap")) {
			App.autoTap = true;
		}
		// Unlike RewardType1, this only sets the enable flags and does not grant the SP unit or
		// item.
		if (reward.ContainsKey ("enable_sp_autoprod")) {
			App.enableSPAutoProd = true;
		}

		if (reward.ContainsKey ("enable_sp_ability")) {
			App.enableSPAbility = true;
		}

	}

	/// <summary>
	/// Dids the app received.
	/// </summary>
	/// <param name="text">Text.</param>
	private void DidAppReceived(string text){

		// The reply is only compared with the literal OK and logged.
		if (text == "OK") {
			Debug.Log ("Successed Did App Received");


		} else {			
			Debug.Log ("Failed Did App Received");
		}
	}

	/// <summary>
	/// Dids the verify rceipt.
	/// </summary>
	void DidVerifyRceipt (string text){

		WaitOut ();

		// A reply that does not decode to a list ends here, and no received report is sent.
		List<object> list = EncryptUtility.DecodePayload(text) as List<object>;
		if (list == null) {
			return;
		}

		List<string> reservedApp= new List<string> ();
		// Each element is cast to a dictionary. Records missing any of the three keys are skipped.
		foreach (Dictionary<string, object> data in list) {
			if (!data.ContainsKey("data_item_id")) {
				continue;
			}
			if (!data.ContainsKey("data_payment_status")) {
				continue;
			}
			if (!data.ContainsKey("data_app_received_date")) {
				continue;
			}

			// Only records whose payment status is exactly "20000" are rewarded.
			if (data["data_payment_status"] == null || data["data_payment_status"].ToString () != "20000") {
				continue;
			}

			// Single quotes are stripped before lookup. Items missing from itemInfo are ignored,
			// so verification depends on DidPurchaseInfo having run first.
			string item_id = data["data_item_id"].ToString ().Replace ("'","");
			if (!itemInfo.ContainsKey (item_id)) {
				continue;
			}

			string received_date = data["data_app_received_date"] == null ? String.Empty : data["data_app_received_date"].ToString ().Replace ("'","");
			string reward = itemInfo [item_id].reward;
			// An empty or all-zero date means the reward was not yet applied, so RewardType1 runs
			// once; RewardType2 runs for every qualifying record.
			if (received_date == String.Empty || received_date == "0000-00-00 00:00:00") {
				RewardType1 (reward);
			}
			RewardType2 (reward);
			// The data_id of every rewarded record, new or already received, is reported back.
			reservedApp.Add (data ["data_id"].ToString ());
		}

		WWWForm form = new WWWForm();
		form.AddField("public_key", string.Empty);

		Dictionary<string,string> requestData = new Dictionary<string,string> ();
		requestData.Add ("game"		, ""+IDManager.gamecode);
		requestData.Add ("store"	, ""+IDManager.platform);
		requestData.Add ("uid"		, SystemInfo.deviceUniqueIdentifier);
		// Any ",]" in the text built from the IDs is replaced with "]".
		requestData.Add ("data_ids"	, NumberUtility.FromValues(reservedApp.ToArray()).Replace (",]","]"));
		form.AddField ("data",EncryptUtility.EncodePayload(requestData));

		RequestData tmp;
		tmp = new RequestData();
		tmp.www = new WWW(URL_APP_RECEIVED, form);
		// The report is sent even when no record qualified, with an empty ID list.
		tmp.action = DidAppReceived;
		requestQueue.Add(tmp);

		WaitIn ("成果反映中...");
	}


	/// <summary>
	/// Dids the purchase.
	/// </summary>
	void DidPurchase(string text)
	{

		// Only an OK reply from the buy endpoint starts receipt verification, which is where
		// rewards are granted.
		if (text == "OK")
		{
			VerifyReceipt();
		} else {			
			Debug.Log ("Failed Did Purchase");
		}

		// Cleared after any reply, OK or not.
		if (instance.ikinariIABMode) {
			instance.ikinariIABMode = false;
		}
	}

	/// <summary>
	/// Dids the purchase info.
	/// </summary>
	/// <param name="text">Text.</param>
	void DidPurchaseInfo(string text)
	{
		WaitOut ();
		
		List<object> list = EncryptUtility.DecodePayload(text) as List<object>;
		if (list == null) {
			return;
		}

		// Replaced rather than merged, so only items in this reply remain.
		itemInfo = new Dictionary<string, ItemInfo> ();
		
		foreach (Dictionary<string, object> data in list) {

			//data_enable取得
			if(data["data_enable"].ToString() == "0"){
				continue;
			}

			ItemInfo tmp = new ItemInfo ();
			tmp.title = data ["data_item_name"].ToString ();
			tmp.disp = data ["data_item_disp"].ToString ();
			tmp.price = data ["data_price"].ToString ();
			tmp.paymentType = data ["data_payment_type"].ToString ();
			tmp.reward = data ["data_reward"].ToString ();
			string itemID = data ["data_item_id"].ToString ();

			// A repeated item ID in the reply makes Add throw, which ends the loop before
			// OpenIAB.init is reached.
			itemInfo.Add (itemID, tmp);
			string dispInfo = "itemID:" + itemID + "\n";
			dispInfo += "itemName:" + data ["data_item_name"].ToString () + "\n";
			dispInfo += "itemDisp:" + data ["data_item_disp"].ToString () + "\n";
			dispInfo += "price:" + data ["data_price"].ToString () + "\n";
			dispInfo += "paymentType:" + data ["data_payment_type"].ToString () + "\n";
			dispInfo += "reward:" + data ["data_reward"].ToString () + "\n";


			Debug.Log (dispInfo);

			//StoreKitアイテム登録
			skuID.Add (itemID);
			// The same ID serves as both the app SKU and the store SKU on Google and iOS.
			OpenIAB.mapSku(itemID, OpenIAB_Android.STORE_GOOGLE, itemID);
			OpenIAB.mapSku(itemID, OpenIAB_iOS.STORE, itemID);
		}

		var options = new Options();
		options.checkInventoryTimeoutMs = 20000;
		options.discoveryTimeoutMs = 10000;
		// Inventory is not checked during init. billingSupportedEvent queries it explicitly
		// afterwards.
		options.checkInventory = false;
		// The Google key comes from the iab_public_key binding, which _Init waited for.
		options.storeKeys = new Dictionary<string, string>{ {OpenIAB_Android.STORE_GOOGLE, SylaRiaFramework.Server.GetBind("iab_public_key")}};
		options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		OpenIAB.init (options);

	}

	/// <summary>
	/// Polls every 0.1 s until ServerManager, AdManager and a non-empty iab_public_key binding
	/// exist, then checks the user's past payments and loads the item list.
	/// </summary>
	IEnumerator _Init() {
		
		while (ServerManager.instance == null) {
			yield return new WaitForSeconds (0.1f);
		}
		while (AdManager.instance == null) {
			yield return new WaitForSeconds (0.1f);
		}
		while (Server.bind == null || Server.GetBind("iab_public_key") == String.Empty) {
			yield return new WaitForSeconds (0.1f);
		}

		ikinariIABMode = Server.GetBind ("ikinari_iab") == "1";

		WWWForm form = new WWWForm();
		form.AddField("public_key", string.Empty);

		//ディクショナリ設定
		Dictionary<string,string> requestData = new Dictionary<string,string> ();
		requestData.Add ("game"			, ""+IDManager.gamecode);
		requestData.Add ("store"		, ""+IDManager.platform);
		requestData.Add ("uid"			, SystemInfo.deviceUniqueIdentifier);
		form.AddField ("data",EncryptUtility.EncodePayload(requestData));

		// The using block disposes the request after its reply is read. Any non-empty payment list
		// turns ikinariIABMode off, while an error leaves the binding's value.
		using (WWW www = new WWW(URL_USER_PAYMENT_INFO,form)) {
			yield return www;

			if (www.error != null) {
				Debug.LogError ("Failed Get User Info");
			} else {
				List<object> list = EncryptUtility.DecodePayload (www.text) as List<object>;
				if (list != null && list.Count>0) {
					ikinariIABMode = false;
				}
			}
		}

		// Runs even when the user-info request failed.
		GetPurchaseInfo();
	}


	#region InAppBilling

	/// <summary>
	/// OnDisable removes these same handlers, so a destroyed duplicate stops receiving OpenIAB
	/// events.
	/// </summary>
	void OnEnable(){
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}
	void OnDisable(){
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}


	//InAppBillingのイベント系
	void billingSupportedEvent(){
		// Marks billing ready for OnBuy, then queries inventory for the registered SKUs and
		// verifies receipts so rewards are applied again.
		_isInitialized = true;
		Debug.Log("billingSupportedEvent");
		OpenIAB.queryInventory(skuID.ToArray());//アイテム一覧を取得
		VerifyReceipt();
	}
	void billingNotSupportedEvent(string error) {
		Debug.Log("billingNotSupportedEvent: " + error);
	}
	void queryInventorySucceededEvent(Inventory inventory)
	{
		Debug.Log("queryInventorySucceededEvent: " + inventory);
		// A null inventory keeps the previous one, and every owned SKU in skuID is then consumed.
		if (inventory != null) {
			_inventory = inventory;
		}
		//ここで全部consumeする
		if (_inventory != null) {
			foreach (string sku in skuID) {
				if (_inventory.HasPurchase (sku)) {
					OpenIAB.consumeProduct (_inventory.GetPurchase(sku));
				}
			}
		}
	}
	void queryInventoryFailedEvent(string error)
	{
		Debug.Log("queryInventoryFailedEvent: " + error);
	}
	void purchaseSucceededEvent(Purchase purchase)
	{
		Debug.Log("purchaseSucceededEvent: " + purchase);
		
		//アイテム情報をPOSTで送る

		WWWForm form = new WWWForm ();
		form.AddField ("public_key", string.Empty);

		//ディクショナリ設定
		Dictionary<String,String> requestData = new Dictionary<String,String> ();
		requestData.Add ("game"				, ""+IDManager.gamecode);
		requestData.Add ("store"			, ""+IDManager.platform);
		requestData.Add ("uid"				, SystemInfo.deviceUniqueIdentifier);
		// SKU, order ID and token go to the buy endpoint, and DidPurchase handles the reply.
		requestData.Add ("item_id"			, purchase.Sku);
		requestData.Add ("order_id"			, purchase.OrderId);
		requestData.Add ("purchase_token"	, purchase.Token);
		form.AddField ("data",EncryptUtility.EncodePayload(requestData));

		RequestData tmp;
		tmp = new RequestData();
		tmp.www = new WWW(URL_BUY, form);
		tmp.action = DidPurchase;
		requestQueue.Add(tmp);

		// The purchase is consumed right away, without waiting for the backend reply.
		OpenIAB.consumeProduct (purchase);

	IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix.buy (purchase.Sku);


		WaitIn ("購入中...");
	}
	void purchaseFailedEvent(int errorCode, string errorMessage) {
		// Ends the wait started in OnBuy.
		WaitOut ();
		Debug.Log("purchaseFailedEvent: " + errorCode + "/" + errorMessage);
	}
	void consumePurchaseSucceededEvent(Purchase purchase){
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
	}

	void consumePurchaseFailedEvent(string error) {
		Debug.Log("consumePurchaseFailedEvent: " + error);
	}

	#endregion

	/// <summary>
	/// One sellable item as read from the server. All fields are strings, and reward holds the JSON
	/// read by GetReward and the RewardType methods.
	/// </summary>
	public struct ItemInfo
	{
		public string title;
		public string disp;
		public string price;
		public string paymentType;
		public string reward;
	}

	/// <summary>
	/// Pairs a running request with the handler Update calls on its text. A null action means the
	/// reply is only disposed.
	/// </summary>
	public struct RequestData {
		public WWW		www;
		public Action<string>	action;
	}

}
