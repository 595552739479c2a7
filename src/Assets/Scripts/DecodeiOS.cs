/*
 * Checks a base64-encoded purchase receipt. isLegitPurchase decodes it and pulls out the quoted
 * value after "purchase-info". It sets the testing flag from the "environment" value, then decodes
 * that purchase info from base64 and searches it for the wanted text. When the text is missing, it
 * stores the quoted "product-id" value, which premiumId and riuarbzg5d1 return afterwards.
 */
using System;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class DecodeiOS{
		
	/// <summary>
	/// Reset by each call that gets past the purchase-info step, and true only when environment is
	/// exactly "Sandbox".
	/// </summary>
	private bool _isForTesting;
	/// <summary>
	/// Written only when whatToFind is absent and a product-id is found; otherwise it keeps its
	/// earlier value.
	/// </summary>
	private string _premium = string.Empty;
	
	public string premiumId(){
		return _premium;
	}

	public string riuarbzg5d1() { return premiumId(); }
	
	public bool isTesting(){
		return _isForTesting;
	}

	public bool isLegitPurchase(string coded, string whatToFind){
		bool contains = false;
		// A null coded throws here. Invalid base64 makes FromBase64String throw FormatException,
		// which is not caught.
		if (coded.Length <= 1) {
			return false;
		}

		byte[] decodedBytes = System.Convert.FromBase64String(coded);
		string decoded = System.Text.Encoding.UTF8.GetString(decodedBytes);
        
		int indexStart = decoded.IndexOf("purchase-info");
        if (indexStart == -1) {
			return false;
		}
		// The search starts past the key's own closing quote, since the key is 13 characters long,
		// so the next quote found opens the value. The offsets 13 and 12 below follow the same
		// rule for "environment" and "product-id".
		indexStart = decoded.IndexOf("\"", indexStart + 15);
		if (indexStart == -1) {
			return false;
		}
		indexStart = indexStart + 1;
		int indexEnd = decoded.IndexOf("\"", indexStart+1);
		if (indexEnd == -1) {
			return false;
		}
		string purchaseInfoEncoded = decoded.Substring(indexStart, indexEnd - indexStart);
		
		// Get the environment (Sandbox or Production)
		indexStart = decoded.IndexOf("environment");
		if (indexStart != -1) {
			indexStart = decoded.IndexOf("\"", indexStart + 13);
			if (indexStart != -1) {
				indexStart = indexStart + 1;
				indexEnd = decoded.IndexOf("\"", indexStart+1);
				if (indexEnd != -1) {
					string envi = decoded.Substring(indexStart, indexEnd - indexStart);
					if (envi.Equals("Sandbox")) {
						_isForTesting = true;
					}
					else {
						_isForTesting = false;
					}
				}
				else{
					_isForTesting = false;
				}
			}
			else {
				_isForTesting = false;
			}
		}
		else{
			_isForTesting = false;
		}
		
		// The purchase-info value is itself base64 and is decoded a second time before searching.
		decodedBytes = System.Convert.FromBase64String(purchaseInfoEncoded);
		decoded = System.Text.Encoding.UTF8.GetString(decodedBytes);

		// string.Contains is ordinal and case-sensitive.
		contains = decoded.Contains (whatToFind);

		if (!contains){
			indexStart = decoded.IndexOf("product-id");
			if (indexStart == -1) {
				return false;
			}
			indexStart = decoded.IndexOf("\"", indexStart + 12);
			if (indexStart == -1) {
				return false;
			}
			indexStart = indexStart + 1;
			indexEnd = decoded.IndexOf("\"", indexStart+1);
			if (indexEnd == -1) {
				return false;
			}
			_premium = decoded.Substring(indexStart, indexEnd - indexStart);
		}
		
		return contains;
	}
}
