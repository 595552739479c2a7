using System;
using System.Text;
using Xunit;

// J13: price parsing and the receipt check
public class ShopTests
{
	[Fact]
	public void PricesAreParsed()
	{
		Assert.Equal(1.99f, PriceConverter.Convert("$1.99"));
		Assert.Equal(2.5f, PriceConverter.Convert("2,5 €"));
		Assert.Equal(129f, PriceConverter.Convert("¥129"));
		// a price with no digits is worth nothing
		Assert.Equal(0f, PriceConverter.Convert("free"));
		Assert.Equal("USD", PriceConverter.CurrencyCodeConverter("US$0.99"));
		// the currency is what is left without digits, separators and spaces
		Assert.Equal("kr", PriceConverter.CurrencyConvert("12,00 kr"));
	}

	static string Receipt(string productId, string environment)
	{
		string purchase = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\n\t\"product-id\" = \"" + productId + "\";\n\t\"quantity\" = \"1\";\n}"));
		return Convert.ToBase64String(Encoding.UTF8.GetBytes("{\n\t\"purchase-info\" = \"" + purchase + "\";\n\t\"environment\" = \"" + environment + "\";\n}"));
	}

	[Fact]
	public void ReceiptIsCheckedAgainstTheProduct()
	{
		var decoder = new DecodeiOS();
		Assert.True(decoder.isLegitPurchase(Receipt("com.example.tuner.chords", "Production"), "com.example.tuner.chords"));
		Assert.False(decoder.isTesting());
		// a receipt for another product is refused and names what it was for
		Assert.False(decoder.isLegitPurchase(Receipt("com.example.tuner.cheap", "Sandbox"), "com.example.tuner.chords"));
		Assert.Equal("com.example.tuner.cheap", decoder.premiumId());
		Assert.True(decoder.isTesting());
		Assert.False(decoder.isLegitPurchase("", "com.example.tuner.chords"));
		Assert.False(decoder.isLegitPurchase(Convert.ToBase64String(Encoding.UTF8.GetBytes("no receipt")), "x"));
	}
}
