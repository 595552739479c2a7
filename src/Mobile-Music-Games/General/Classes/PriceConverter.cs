/*
 * Turns store price strings into a numeric text, a float amount, a currency symbol text or an ISO
 * currency code. Each method works on its own copy of the input. They share only the static regex
 * pattern, which each method overwrites before use.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class PriceConverter : MonoBehaviour
{
	static string reg;
	static char dot, com;

	/// <summary>
	/// Example: "US$ 1,99." becomes "1,99". Input with no digits becomes empty.
	/// </summary>
	public static string SimpleConverter(string price)
	{
		string _p = price;

		reg = @"[^0-9.,]";
		_p = Regex.Replace(_p, reg, string.Empty);

		int n = 0;
		// Only digits, dots and commas remain, so a failed single-character parse means a
		// separator is being trimmed.
		while (_p.Length > 0 && !int.TryParse("" + _p[_p.Length - 1], out n))
		{
			_p = _p.Remove(_p.Length - 1, 1);
		}
		while (_p.Length > 0 && !int.TryParse("" + _p[0], out n))
		{
			_p = _p.Remove(0, 1);
		}

		return _p;
	}

	/// <summary>
	/// Reads the position of the last separator as the decimal point and scales the digit-only
	/// integer by 100, 10 or 1. Unparsable or empty text yields 0.
	/// </summary>
	public static float Convert(string price)
	{
		string _p = price;

		reg = @"[^0-9.,]";
		_p = Regex.Replace(_p, reg, string.Empty);

		int n = 0;
		// Length > 1 keeps one character, so a lone separator still reaches the parse, which fails
		// and gives 0.
		while(_p.Length > 1 && !int.TryParse("" + _p[_p.Length - 1], out n))
		{
			_p = _p.Remove(_p.Length - 1, 1);
		}
		while(_p.Length > 1 && !int.TryParse("" + _p[0], out n))
		{
			_p = _p.Remove(0, 1);
		}

		float _r = 0;
		// Two digits after a separator: "1.234,56" gives digits 123456, and 123456 / 100 =
		// 1234.56.
		if (_p.Length >= 4)
		{
			if (_p[_p.Length - 3] == '.' || _p[_p.Length - 3] == ',')
			{
				reg = @"[^0-9]";
				_p = Regex.Replace(_p, reg, string.Empty);
				int _val = 0;
				int.TryParse(_p, out _val);
				_r = (float)_val/100f;
				return _r;
			}
		}
		// One digit after a separator: "12.5" gives 125, and 125 / 10 = 12.5.
		if (_p.Length >= 3)
		{
			if (_p[_p.Length - 2] == '.' || _p[_p.Length - 2] == ',')
			{
				reg = @"[^0-9]";
				_p = Regex.Replace(_p, reg, string.Empty);
				int _val = 0;
				int.TryParse(_p, out _val);
				_r = (float)_val/10f;
				return _r;
			}
		}

		// No decimal separator found, so every separator is taken as grouping: "1,000" gives 1000.
		reg = @"[^0-9]";
		_p = Regex.Replace(_p, reg, string.Empty);
		int _value = 0;
		int.TryParse(_p, out _value);
		_r = (float)_value;
		return _r;
	}

	/// <summary>
	/// Leaves the symbol or currency text. Example: "€ 1,99" becomes "€".
	/// </summary>
	public static string CurrencyConvert(string price)
	{
		string _p = price;

		reg = @"\d";
		_p = Regex.Replace(_p, reg, string.Empty);
		_p = _p.Replace(".", string.Empty);
		_p = _p.Replace(",", string.Empty);
		_p = _p.Replace(" ", string.Empty);
		_p = _p.Replace("?", string.Empty);

		return _p;
	}

	/// <summary>
	/// Maps symbols or codes in a price string to an ISO code by testing them in order. The first
	/// match wins and null is returned if nothing matches. The order matters because the tests are
	/// plain substring checks.
	/// </summary>
	public static string CurrencyCodeConverter(string price)
	{
		if (price.Contains("" + '€'))
		{
			return "EUR";
		}
		else if (price.Contains("MX") && price.Contains("" + '$'))
		{
			return "MXN";
		}
		else if (price.Contains("AR") && price.Contains("" + '$'))
		{
			return "ARS";
		}
		else if (price.Contains("R") && price.Contains("" + '$') )
		{
			return "BRL";
		}
		else if (price.Contains("NZ") && price.Contains("" + '$') )
		{
			return "NZD";
		}
		else if (price.Contains("AU") && price.Contains("" + '$'))
		{
			return "AUD";
		}
		else if (price.Contains("CA") && price.Contains("" + '$'))
		{
			return "CAD";
		}
		else if (price.Contains("US") && price.Contains("" + '$'))
		{
			return "USD";
		}
		else if (price.Contains("USD"))
		{
			return "USD";
		}
		else if (price.Contains("A") && price.Contains("" + '$'))
		{
			return "AUD";
		}
		else if (price.Contains("NT") && price.Contains("" + '$'))
		{
			return "TWD";
		}
		else if (price.Contains("" + '$'))
		{
			return "USD";
		}
		else if (price.Contains("" + 'р' + 'у' + 'б'))
		{
			return "RUB";
		}
		else if (price.Contains("" + '£'))
		{
			return "GBP";
		}
		else if (price.Contains("" + '₩'))
		{
			return "KRW";
		}
		else if (price.Contains("" + '¥'))
		{
			return "JPY";
		}
		else if (price.Contains("" + '￥'))
		{
			return "JPY";
		}
		else if (price.Contains("Php"))
		{
			return "PHP";
		}
		else if (price.Contains("Rp"))
		{
			return "IDR";
		}
		else if (price.Contains("CRC"))
		{
			return "CRC";
		}
		else if (price.Contains("PEN"))
		{
			return "PEN";
		}
		else if (price.Contains("MYR"))
		{
			return "MYR";
		}
		else if (price.Contains("CLP"))
		{
			return "CLP";
		}
		else if (price.Contains("COP"))
		{
			return "COP";
		}
		else if (price.Contains("" + '₴'))
		{
			return "UAH";
		}
		else if (price.Contains("" + '฿'))
		{
			return "THB";
		}
		else if (price.Contains("" + 'B' + 's' + "."))
		{
			return "VEF";
		}
		else if (price.Contains("" + 'B' + 's'))
		{
			return "BOB";
		}
		else if (price.Contains("" + 'z' + 'ł'))
		{
			return "PLN";
		}
		else if (price.Contains("IDR"))
		{
			return "IDR";
		}
		else if (price.Contains("" + 'S' + '/' + '.'))
		{
			return "PEN";
		}
		else if (price.Contains("Rs"))
		{
			return "INR";
		}
		else if (price.Contains("RM"))
		{
			return "MYR";
		}
		else if (price.Contains("SAR"))
		{
			return "SAR";
		}
		else if (price.Contains("THB"))
		{
			return "THB";
		}
		else if (price.Contains("AUD"))
		{
			return "AUD";
		}
		else if (price.Contains("BOB"))
		{
			return "BOB";
		}
		else if (price.Contains("BGN"))
		{
			return "BGN";
		}
		else if (price.Contains("CAD"))
		{
			return "CAD";
		}
		else if (price.Contains("CZK"))
		{
			return "CZK";
		}
		else if (price.Contains("" + '₡'))
		{
			return "CRC";
		}
		else if (price.Contains("DKK"))
		{
			return "DKK";
		}
		else if (price.Contains("EGP"))
		{
			return "EGP";
		}
		else if (price.Contains("HKD"))
		{
			return "HKD";
		}
		else if (price.Contains("HUF"))
		{
			return "HUF";
		}
		else if (price.Contains("" + '₨'))
		{
			return "INR";
		}
		else if (price.Contains("INR"))
		{
			return "INR";
		}
		else if (price.Contains("ILS"))
		{
			return "ILS";
		}
		else if (price.Contains("LBP"))
		{
			return "LBP";
		}
		else if (price.Contains("LTL"))
		{
			return "LTL";
		}
		else if (price.Contains("MAD"))
		{
			return "MAD";
		}
		else if (price.Contains("NZD"))
		{
			return "NZD";
		}
		else if (price.Contains("NOK"))
		{
			return "NOK";
		}
		else if (price.Contains("PKR"))
		{
			return "PKR";
		}
		else if (price.Contains("" + '₱'))
		{
			return "PHP";
		}
		else if (price.Contains("PLN"))
		{
			return "PLN";
		}
		else if (price.Contains("RON"))
		{
			return "RON";
		}
		else if (price.Contains("RUB"))
		{
			return "RUB";
		}
		else if (price.Contains("" + '₽'))
		{
			return "RUB";
		}
		else if (price.Contains("SAR"))
		{
			return "SAR";
		}
		else if (price.Contains("SGD"))
		{
			return "SGD";
		}
		else if (price.Contains("ZAR"))
		{
			return "ZAR";
		}
		else if (price.Contains("SEK"))
		{
			return "SEK";
		}
		else if (price.Contains("TWD"))
		{
			return "TWD";
		}
		else if (price.Contains("TRY"))
		{
			return "TRY";
		}
		else if (price.Contains("AED"))
		{
			return "AED";
		}
		else if (price.Contains("VEF"))
		{
			return "VEF";
		}
		else if (price.Contains("VND"))
		{
			return "VND";
		}
		else if (price.Contains("R"))
		{
			return "ZAR";
		}
		else
		{
			return null;
		}
	}
}
