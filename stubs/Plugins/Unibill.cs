// Stand-in for the Unibill billing plug-in. It answers unpaid: no store is here, so every
// purchase the game starts fails as a store reports a failed purchase. Only a test's own call to
// Unibiller.MarkPaidForTest(id) lets a purchase of that id complete.
using System;
using System.Collections.Generic;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

public class PurchasableItem
{
	public PurchasableItem(string id, string name = null, string localizedPriceString = "")
	{
		Id = id;
		this.name = name ?? id;
		this.localizedPriceString = localizedPriceString;
		receipt = string.Empty;
	}

	public string Id { get; private set; }
	public string name { get; private set; }
	public string localizedPriceString { get; private set; }
	public string receipt { get; internal set; }
}

public class PurchaseEvent
{
	public PurchaseEvent(PurchasableItem item, string receipt) { PurchasedItem = item; Receipt = receipt; }

	public PurchasableItem PurchasedItem { get; private set; }
	public string Receipt { get; private set; }
}

public class PurchaseFailedEvent
{
	public PurchaseFailedEvent(PurchasableItem item, string message) { PurchasedItem = item; Message = message; }

	public PurchasableItem PurchasedItem { get; private set; }
	public string Message { get; private set; }
}

public static class Unibiller
{
	private static readonly List<PurchasableItem> items = new List<PurchasableItem>();
	private static readonly HashSet<string> paidForTest = new HashSet<string>();
	private static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

	public static event Action<UnibillState> onBillerReady;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

	public static bool Initialised { get; private set; }
	public static PurchasableItem[] AllPurchasableItems { get { return items.ToArray(); } }

	public static void Initialise()
	{
		Initialised = true;
		// This stub reports SUCCESS every time, where Unibill can report errors.
		if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
	}

	public static void initiatePurchase(string purchasableId, string developerPayload = "")
	{
		initiatePurchase(FindItem(purchasableId) ?? new PurchasableItem(purchasableId), developerPayload);
	}

	public static void initiatePurchase(PurchasableItem purchasable, string developerPayload = "")
	{
		if (!paidForTest.Contains(purchasable.Id))
		{
			if (onPurchaseFailed != null) onPurchaseFailed(new PurchaseFailedEvent(purchasable, "unpaid: no store in this build"));
			return;
		}
		paidForTest.Remove(purchasable.Id);
		int count;
		purchaseCounts.TryGetValue(purchasable.Id, out count);
		purchaseCounts[purchasable.Id] = count + 1;
		// A made-up string, not a store receipt.
		purchasable.receipt = "test-receipt-" + purchasable.Id + "-" + (count + 1);
		if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(purchasable, purchasable.receipt));
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		return item != null && purchaseCounts.TryGetValue(item.Id, out count) ? count : 0;
	}

	private static PurchasableItem FindItem(string id) { return items.Find(i => i.Id == id); }

	// Test hooks: only a test may add store items or mark the next purchase of an id as paid.
	public static void AddItemForTest(PurchasableItem item) { items.Add(item); }
	public static void MarkPaidForTest(string id) { paidForTest.Add(id); }
}
