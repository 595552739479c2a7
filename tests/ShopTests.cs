using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// Price parsing and the receipt check
public class ShopTests
{
	[Fact]
	public void PricesAreParsed()
	{
		// A comma is read as a decimal separator just as a dot is.
		Assert.Equal(1.99f, PriceConverter.Convert("$1.99"));
		Assert.Equal(2.5f, PriceConverter.Convert("2,5 €"));
		Assert.Equal(129f, PriceConverter.Convert("¥129"));
		// a price with no digits is worth nothing
		Assert.Equal(0f, PriceConverter.Convert("free"));
		Assert.Equal("", PriceConverter.SimpleConverter("free"));
		// "US$" maps to the ISO code USD.
		Assert.Equal("USD", PriceConverter.CurrencyCodeConverter("US$0.99"));
		// the currency is what is left without digits, separators and spaces
		Assert.Equal("kr", PriceConverter.CurrencyConvert("12,00 kr"));
	}

	internal static string Receipt(string productId, string environment)
	{
		// The receipt is two layers of Base64 text in key = value; form. The inner purchase-info
		// names the product, and the outer layer adds the environment.
		string purchase = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\n\t\"product-id\" = \"" + productId + "\";\n\t\"quantity\" = \"1\";\n}"));
		return Convert.ToBase64String(Encoding.UTF8.GetBytes("{\n\t\"purchase-info\" = \"" + purchase + "\";\n\t\"environment\" = \"" + environment + "\";\n}"));
	}

	[Fact]
	public void ReceiptIsCheckedAgainstTheProduct()
	{
		var decoder = new DecodeiOS();
		Assert.True(decoder.isLegitPurchase(Receipt("com.example.tuner.chords", "Production"), "com.example.tuner.chords"));
		// A Production receipt is not a testing one, while the Sandbox receipt below is. Even a
		// refused receipt sets premiumId and isTesting.
		Assert.False(decoder.isTesting());
		// a receipt for another product is refused and names what it was for
		Assert.False(decoder.isLegitPurchase(Receipt("com.example.tuner.cheap", "Sandbox"), "com.example.tuner.chords"));
		Assert.Equal("com.example.tuner.cheap", decoder.premiumId());
		Assert.True(decoder.isTesting());
		// An empty string, or Base64 text that is not a receipt, is refused rather than throwing.
		Assert.False(decoder.isLegitPurchase("", "com.example.tuner.chords"));
		Assert.False(decoder.isLegitPurchase(Convert.ToBase64String(Encoding.UTF8.GetBytes("no receipt")), "x"));
	}

	// the test's own transaction, answered by the store stand-in in the next frame
	static void Deliver(string productId, string receiptFor)
	{
		StoreKitManager.DeliverTestTransaction(new StoreKitTransaction { productIdentifier = productId, base64EncodedTransactionReceipt = Receipt(receiptFor, "Production") });
		Engine.Run(0.1f);
	}

	// the shop's buy button (the store stand-in cancels it), then the test's own transaction completes it
	internal static void Buy(string productId)
	{
		// Chord products are on tab 1 and everything else is on tab 0.
		GUIChooser.Instance.OpenShopTab(productId.Contains("chords") ? 1 : 0);
		Engine.Run(1.5f);
		UICamera.Click(ShellTests.At("Shop(Clone)/Items/" + productId + "/PriceBox/Buy"));
		Engine.Run(0.1f);
		// The store cancels the button's purchase, and its warning is dismissed before the
		// transaction is delivered.
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
		Deliver(productId, productId);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
	}

	[Fact]
	public void TheShopListsPricesTheStoreAnswersUnpaidAndOnlyAVerifiedPurchaseUnlocks()
	{
		TestEngine.Fresh();
		PlayerPrefs.SetInt("sessionCount", 5);
		// a hand-set key without its token unlocks nothing
		PlayerPrefs.SetInt("Ukulele1Open", 1);
		ShellTests.StartApp();
		Assert.False(SaveShop.ukulele1Open);

		GUIChooser.Instance.OpenShopTab(0);
		Engine.Run(1.5f);
		var item = ShellTests.At("Shop(Clone)/Items/com.drasaren.guitartuna.ukulele");
		Assert.Equal("0.99", item.transform.Find("PriceBox/Price").GetComponent<UILabel>().text);
		// At would throw, so the missing chordsall item is checked with transform.Find.
		Assert.Null(ShellTests.At("Shop(Clone)/Items").transform.Find("com.drasaren.guitartuna.chordsall"));
		// the bundle costs less than its parts
		Assert.Equal("-27%", ShellTests.At("Shop(Clone)/Items/com.drasaren.guitartuna.custombundle/Saving/Percent").GetComponent<UILabel>().text);
		// the chords tab lays out its own items from the grid's first place, then back
		GUIChooser.Instance.OpenShopTab(1);
		Engine.Run(1.5f);
		// After the switch, a chords item is expected at the grid's origin.
		Assert.Contains(ShellTests.At("Shop(Clone)/Items").transform.Cast<Transform>(), t => t.localPosition.x == 0 && t.localPosition.y == 0 && t.name.Contains("chords"));
		GUIChooser.Instance.OpenShopTab(0);
		Engine.Run(1.5f);
		// Switching tabs rebuilds the items, so the ukulele item is looked up again.
		item = ShellTests.At("Shop(Clone)/Items/com.drasaren.guitartuna.ukulele");

		UICamera.Click(item.transform.Find("PriceBox/Buy").gameObject);
		Engine.Run(0.1f);
		// The cancel from the button purchase unlocks nothing.
		Assert.Equal("Cancelled", ShellTests.At("Warnings/Warning(Clone)/Text").GetComponent<UILabel>().text);
		Assert.False(SaveShop.ukulele1Open);

		// a receipt for another product is refused
		Deliver("com.drasaren.guitartuna.ukulele", "com.drasaren.guitartuna.bass");
		Assert.Equal("The purchase could not be verified", ShellTests.At("Warnings/Warning(Clone)/Text").GetComponent<UILabel>().text);
		Assert.False(SaveShop.ukulele1Open);

		Deliver("com.drasaren.guitartuna.ukulele", "com.drasaren.guitartuna.ukulele");
		// The ukulele product opens the cavaquinho as well, but not the bass.
		Assert.True(SaveShop.ukulele1Open && SaveShop.cavaquinho1Open);
		Assert.False(SaveShop.bass41Open);
		// A bought item hides its price box.
		Assert.False(item.transform.Find("PriceBox").gameObject.activeSelf);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));

		// a restore with no transaction changes nothing; a later purchase is thanked for again
		UICamera.Click(ShellTests.At("Shop(Clone)/Restore"));
		Engine.Run(0.1f);
		Assert.Equal("Your purchases are restored", ShellTests.At("Warnings/Warning(Clone)/Text").GetComponent<UILabel>().text);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
		Assert.False(SaveShop.bass41Open);
		UICamera.Click(ShellTests.At("Shop(Clone)/Items/com.drasaren.guitartuna.custombundle/PriceBox/Buy"));
		Engine.Run(0.1f);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
		Deliver("com.drasaren.guitartuna.custombundle", "com.drasaren.guitartuna.custombundle");
		Assert.Equal("Your new tunings are unlocked", ShellTests.At("Warnings/Warning(Clone)/Text").GetComponent<UILabel>().text);
		UICamera.Click(ShellTests.At("Warnings/Warning(Clone)/Button"));
		// the custom bundle opens every tuning
		Assert.True(SaveShop.guitarCustomOpen && SaveShop.bass41Open && SaveShop.violin1Open && SaveShop.guitar121Open);
		TestEngine.Assert.NoErrors();

		// the unlocks and their tokens are kept
		Engine.Reset();
		// The statics are cleared by hand so that only what StartApp reads back from prefs and
		// tokens can set them again. Reset keeps the data folder.
		SaveShop.ukulele1Open = SaveShop.bass41Open = false;
		ShellTests.StartApp();
		Assert.True(SaveShop.ukulele1Open && SaveShop.bass41Open);
	}
}
