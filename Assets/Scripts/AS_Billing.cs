/*
 * Keeps one billing object alive across scenes, connects Unibiller's events to its handlers and
 * initialises the store. When a purchase completes, the product id is looked up in the shop's
 * goods definitions. On a match it sends a per-product statistics event and writes the receipt to
 * the purchase log with a Unix-seconds timestamp. It then passes that timestamp and receipt to the
 * shop object, adds the price to total spending and calls ClientAMS. RestoreAllUnreceivedReceipts
 * separately writes each store item's receipt into the purchase log.
 */
using UnityEngine;

public class AS_Billing : MonoBehaviour {

	public static AS_Billing instance;
	
	// Use this for initialization
	void Awake ()
	{
		// Only the first instance becomes the static instance, survives scene loads and starts
		// billing; later copies destroy themselves, so the Unibiller handlers are attached once.
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			StartBill();
		} else {
			Destroy(gameObject);
		}
	}
	
	private void StartBill()
	{
		// Handlers are attached before Initialise so that any callback Initialise raises reaches
		// them.
		Unibiller.onBillerReady += onBillerReady;
		Unibiller.onTransactionsRestored += onTransactionsRestored;
		Unibiller.onPurchaseFailed += onFailed;
		Unibiller.onPurchaseCompleteEvent += onPurchased;
		Unibiller.Initialise();
	}
	
	/// <summary>
	/// Only logs the state, then each item's id and localized price.
	/// </summary>
	private void onBillerReady(UnibillState state)
	{
		AS_Log.Warning("onBillerReady:" + state);
		foreach (PurchasableItem item in Unibiller.AllPurchasableItems)
		{
			AS_Log.Warning("Item: " + item.Id + " " + item.localizedPriceString);
		}
	}
	
	private void onTransactionsRestored (bool success) {
		AS_Log.Warning("Transactions restored.");
	}
	
	private void onPurchased(PurchaseEvent e)
	{
		AS_Log.Warning("### onPurchased: itemID: " + e.PurchasedItem.Id);
		AS_GoodsDefine item = AS_ShopDefine.instance.Find(e.PurchasedItem.Id);
		
		// A definition with an empty id counts as not found. The player is told to contact
		// support, and nothing is logged, added or sent, but the two log lines at the end still
		// run.
		if (item.id == string.Empty) {
			AS_Log.Error("Goods define not found: " + e.PurchasedItem.Id + " x " + Unibiller.GetPurchaseCount(e.PurchasedItem));
			
			AS_MessageClass.Show("Goods purchased not found! Please contact customer service.");
		}
		else
		{
			// The cast drops any fraction: a price of 120.9 adds 120 to TotalExpense.
			int amount = (int)item.price;
			Debug.LogWarning(">>>> onPurchased: " + e.PurchasedItem.Id + " : " + amount);
			
			// Each listed product id sends its own statistics event; any other id sends none but
			// is otherwise handled the same way.
			if(e.PurchasedItem.Id == "jp.co.velrovia.cube001"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase100");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube002"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase400");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube003"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase1000");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube004"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase3000");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube005"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase4000");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube006"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase5000");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube007"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchase9800");
			}else if(e.PurchasedItem.Id == "jp.co.velrovia.cube009"){
					AS_Statistics.SendEvent(
					AS_StatisticsType.BOTH,
					"cubepuchasebegginerset");
			}
			
			// Whole seconds since the Unix epoch, truncated to int.
			int timestamp = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
			// The log entry takes the shop object's current action id; the same timestamp and
			// receipt are stored on the shop object before ClientAMS runs last.
			AS_GlobalData.Instance.AddPurchaseLog(timestamp, AS_ShopGoogleClass.instance.GetActionID(), e.Receipt);
			AS_ShopGoogleClass.instance.SetTimestamp(timestamp);
			AS_ShopGoogleClass.instance.SetReceipt(e.Receipt);
			AS_GlobalData.Instance.TotalExpense += amount;
			
			DoSendClientAMS();
		}

		AS_Log.Warning("Purchase OK: " + e.PurchasedItem.Id + " receipt:" + e.Receipt);
		AS_Log.Warning(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
	}
	
	public void DoSendClientAMS()
	{
		AS_ShopGoogleClass.instance.ClientAMS();
	}
	
	private void onFailed(PurchaseFailedEvent evt) {
		// Hides the connecting message so the UI does not stay waiting, then only logs the failure
		// text.
		AS_ConnectingMsgClass.hide();
		AS_Log.Error("Purchase failed: " + evt.Message);
	}
	
	public void RestoreAllUnreceivedReceipts()
	{
		// idx counts across all items so every entry gets its own timestamp: three items logged at
		// second T get T, T+1 and T+2.
		int idx = 0;
		foreach (PurchasableItem item in Unibiller.AllPurchasableItems)
		{
			AS_GoodsDefine define = AS_ShopDefine.instance.Find(item.Id);
			
			// get all unreceived receipts.
			string[] data = new string[] {item.receipt};
			
			AS_Log.Log("######## restore receipt " + item.Id + " total: " + data.Length);
			for (int i = 0; i < data.Length; ++i) {
				
				AS_Log.Log("######## restore: item: " + item.Id + " receipt: " + data[i]);
				
				int timestamp = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds + idx;
				idx++;
				
				// The goods definition's count is passed where onPurchased passes the action id.
				AS_GlobalData.Instance.AddPurchaseLog(timestamp, define.count, data[i]);
			}
		}
	}
	
}
