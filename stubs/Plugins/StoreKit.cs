// Stand-in for Prime31's StoreKit plugin (the App Store). It answers unpaid: the product list is the file
// <UNITY_WWW_ROOT>/appstore/products.json, every purchase ends in purchaseCancelledEvent (a product the
// store does not know: purchaseFailedEvent), a restore finishes with no transaction. Only a test's own call
// of StoreKitManager.DeliverTestTransaction makes a purchase succeed. Events arrive in the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class StoreKitProduct
{
	public string productIdentifier;
	public string title;
	public string description;
	public string price;
	public string currencyCode;
	public string currencySymbol;
	public string formattedPrice;
	public override string ToString() { return string.Format("<StoreKitProduct> ID: {0}, title: {1}, price: {2} {3}", productIdentifier, title, price, currencyCode); }
}

public class StoreKitTransaction
{
	public string productIdentifier;
	public string base64EncodedTransactionReceipt;
	public int quantity = 1;
	public override string ToString() { return string.Format("<StoreKitTransaction> ID: {0}, quantity: {1}", productIdentifier, quantity); }
}

public class StoreKitDownload
{
	public string contentIdentifier;
	public float progress;
	public override string ToString() { return "<StoreKitDownload> " + contentIdentifier; }
}

public static class StoreKitManager
{
	public static event Action<List<StoreKitProduct>> productListReceivedEvent;
	public static event Action<string> productListRequestFailedEvent;
	public static event Action<StoreKitTransaction> productPurchaseAwaitingConfirmationEvent;
	public static event Action<StoreKitTransaction> purchaseSuccessfulEvent;
	public static event Action<string> purchaseCancelledEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<string> restoreTransactionsFailedEvent;
	public static event Action restoreTransactionsFinishedEvent;
	public static event Action<List<StoreKitDownload>> paymentQueueUpdatedDownloadsEvent;

	static readonly Queue<Action> pending = new Queue<Action>();
	static bool hooked;

	/// <summary>Runs the event in the next frame, as the store answers asynchronously.</summary>
	internal static void Later(Action a)
	{
		if (!hooked)
		{
			hooked = true;
			Engine.FrameStart += () => { while (pending.Count > 0) pending.Dequeue()(); };
			Engine.Resetting += () => pending.Clear();
		}
		pending.Enqueue(a);
	}

	internal static void ProductList(List<StoreKitProduct> products) { Later(() => productListReceivedEvent?.Invoke(products)); }
	internal static void ProductListFailed(string error) { Later(() => productListRequestFailedEvent?.Invoke(error)); }
	internal static void Cancelled(string error) { Later(() => purchaseCancelledEvent?.Invoke(error)); }
	internal static void Failed(string error) { Later(() => purchaseFailedEvent?.Invoke(error)); }
	internal static void RestoreFinished() { Later(() => restoreTransactionsFinishedEvent?.Invoke()); }

	/// <summary>For tests only: the store delivers this transaction as a successful purchase.</summary>
	public static void DeliverTestTransaction(StoreKitTransaction transaction)
	{
		Later(() =>
		{
			productPurchaseAwaitingConfirmationEvent?.Invoke(transaction);
			purchaseSuccessfulEvent?.Invoke(transaction);
		});
	}
}

public static class StoreKitBinding
{
	/// <summary>The products the last request answered.</summary>
	static List<StoreKitProduct> known = new List<StoreKitProduct>();

	public static bool canMakePayments() { return true; }

	public static void requestProductData(string[] productIdentifiers)
	{
		var path = WWW.MapToFile("https://appstore/products.json");
		if (path == null || !File.Exists(path)) { StoreKitManager.ProductListFailed("Cannot connect to iTunes Store"); return; }
		var list = MiniJSON.Json.Deserialize(File.ReadAllText(path)) as List<object>;
		known = (list ?? new List<object>()).OfType<Dictionary<string, object>>()
			.Select(d => new StoreKitProduct
			{
				productIdentifier = d.TryGetValue("productIdentifier", out var id) ? id as string : null,
				title = d.TryGetValue("title", out var t) ? t as string : "",
				description = d.TryGetValue("description", out var de) ? de as string : "",
				price = d.TryGetValue("price", out var p) ? Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture) : "",
				currencyCode = d.TryGetValue("currencyCode", out var c) ? c as string : "",
				currencySymbol = d.TryGetValue("currencySymbol", out var s) ? s as string : "",
			})
			.Where(p => productIdentifiers.Contains(p.productIdentifier)).ToList();
		foreach (var p in known) p.formattedPrice = p.currencySymbol + p.price;
		StoreKitManager.ProductList(known);
	}

	/// <summary>Nobody pays here: the purchase is cancelled (failed for a product the store does not sell).</summary>
	public static void purchaseProduct(string productIdentifier, int quantity)
	{
		if (known.Any(p => p.productIdentifier == productIdentifier)) StoreKitManager.Cancelled("Cancelled");
		else StoreKitManager.Failed("Invalid product identifier: " + productIdentifier);
	}

	public static void restoreCompletedTransactions() { StoreKitManager.RestoreFinished(); }
}
