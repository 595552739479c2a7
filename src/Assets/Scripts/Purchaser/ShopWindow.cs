/*
 * Handles in-app purchases through StoreKit and unlocks content in SaveShop and PlayerPrefs. On
 * Start, if the device is online, it waits 0.1s, subscribes a handler that stores the product list
 * in a static field, and requests data for every identifier in productIdentifiers. The shop UI is
 * filled from that list by a polling coroutine. Purchase and restore requests show a blocking
 * overlay, and the StoreKit events subscribed in OnEnable lead back here. A successful purchase
 * has its receipt checked by DecodeiOS, unlocks flags, hides the overlay and shows popups and
 * analytics unless restorePressed is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

using GA.API;

/// <summary>
/// The public entry points are ShowShopWindow, ButtonPressed, RestorePressed and the Purchase*
/// unlock methods. Everything else is driven by coroutines or by StoreKitManager events.
/// </summary>
public class ShopWindow : MonoBehaviour
{
	/// <summary>
	/// Caches the last answer from StoreKitBinding.canMakePayments(). GetCanMakePayments refreshes
	/// it on every call, so it is only as current as the latest check.
	/// </summary>
	private bool canMakePayments;
	/// <summary>
	/// Static, so every instance reads the same list. It stays null until the lambda added in
	/// InAppStart receives productListReceivedEvent, and SetItems and RestorePressed wait or bail
	/// on a null or empty list.
	/// </summary>
	private static List<StoreKitProduct> _allProducts;
	/// <summary>
	/// Cached shop UI component, looked up lazily. Unity's overloaded null check makes a destroyed
	/// component compare equal to null, so the lookups in ShowShopWindow, SetItems and Block run
	/// again after the shop object is gone.
	/// </summary>
	private ShopWindowUI swui;
	/// <summary>
	/// Set to true by PurchaseSuccess and RestoreSuccess. Nothing in this class resets it.
	/// </summary>
	public bool wasPurchase;
	/// <summary>
	/// Set to true when a restore starts and cleared by PurchaseProduct. While it is true,
	/// SuccessPopUpAndEvents suppresses popups and analytics for each transaction that comes back.
	/// </summary>
	public bool restorePressed;
	/// <summary>
	/// Created on the first purchase or restore. purchaseSuccessfulE relies on it to validate
	/// receipts, and SendGABusinessEvent uses it to skip test purchases.
	/// </summary>
	private DecodeiOS decodeiOS;
	/// <summary>
	/// The overlay state Block could not apply yet because the shop UI was missing. Wait reapplies
	/// whatever value is stored at the moment it fires, so a later Block call overrides an earlier
	/// pending one.
	/// </summary>
	private bool prevBlock;
	/// <summary>
	/// Sent as-is to StoreKit and to the UI's Set method. The switch cases in PurchaseTuning and
	/// PurchaseChords match these exact strings, and SuccessUnlocking routes any identifier
	/// containing "chords" to PurchaseChords.
	/// </summary>
	private string[] productIdentifiers = {
		"com.drasaren.guitartuna.custombundle",
		"com.drasaren.guitartuna.heavybundle",
		"com.drasaren.guitartuna.openbundle",
		"com.drasaren.guitartuna.ukulele",
		"com.drasaren.guitartuna.bass",
		"com.drasaren.guitartuna.proversion",
		"com.drasaren.guitartuna.guitars",
		"com.drasaren.guitartuna.otherinstruments",
		"com.drasaren.guitartuna.banjo",
		"com.drasaren.guitartuna.balalaika",
		"com.drasaren.guitartuna.mandolin",
		"com.drasaren.guitartuna.guitar7",
		"com.drasaren.guitartuna.guitar12",
		"com.drasaren.guitartuna.violin",
		"com.drasaren.guitartuna.chordsall",
		"com.drasaren.guitartuna.chordsopen",
		"com.drasaren.guitartuna.chordspower",
		"com.drasaren.guitartuna.chordsseventh",
		"com.drasaren.guitartuna.chordsashape",
		"com.drasaren.guitartuna.chordseshape"
	};

	/// <summary>
	/// Returns the shared list itself rather than a copy, so callers see null until the store
	/// answers.
	/// </summary>
	public static List<StoreKitProduct> Products
	{
		get { return _allProducts; }
	}

	/// <summary>
	/// Filled with the error text from a failed product list request and left empty otherwise.
	/// </summary>
	public static string shopText = string.Empty;
	
	private void Awake()
	{
		// Keeps the object across scene loads so its coroutines and StoreKit event subscriptions
		// outlive the scene that created it.
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		// When offline at launch the product request never runs, because nothing here retries it.
		// _allProducts then stays null and SetItems keeps polling.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			StartCoroutine(ConnectToMarket());
		}
	}

	private void OnDestroy()
	{
		// Stops the SetItems polling chains and the Block/Wait retries, which would otherwise keep
		// rescheduling themselves.
		StopAllCoroutines();
	}

	/// <summary>
	/// Looks up the instantiated shop prefab by its clone name and shows the loading text if no
	/// products have arrived yet. It then hands the tab index to SetItems, which fills the items
	/// once the list exists.
	/// </summary>
	public void ShowShopWindow(int tab)
	{
		GameObject shop = GameObject.Find("Shop(Clone)");
		if (shop != null)
		{
			swui = shop.GetComponent<ShopWindowUI>();
			if (swui != null)
			{
				if (_allProducts == null || _allProducts.Count <= 0)
				{
					swui.LoadingText(true);
				}
				else
				{
					swui.LoadingText(false);
				}
			}
		}
		// Starts even when the shop object was not found, because SetItems falls back to
		// FindObjectOfType.
		StartCoroutine(SetItems(tab));
	}

	/// <summary>
	/// Waits one second, then either fills the UI or starts another copy of itself, so it
	/// effectively polls once per second until the product list is non-empty. For example, if the
	/// list arrives 2.5s after ShowShopWindow, the runs at 1s and 2s only refresh the loading text
	/// and the run at 3s calls Set.
	/// </summary>
	private IEnumerator SetItems(int tab)
	{
		yield return new WaitForSeconds(1f);
		if (_allProducts != null && _allProducts.Count > 0)
		{
			if (swui != null)
			{
				swui.LoadingText(false);
				swui.Set(productIdentifiers, tab);
			}
			else
			{
				// Fallback search across the whole scene when the cached component is missing or
				// was destroyed.
				swui = FindObjectOfType<ShopWindowUI>();
				if (swui != null)
				{
					swui.LoadingText(false);
					swui.Set(productIdentifiers, tab);
				}
			}
		}
		else
		{
			if (swui != null)
			{
				swui.LoadingText(true);
			}
			// Each retry is a new coroutine rather than a loop. Two calls to ShowShopWindow
			// therefore poll in parallel, and each chain ends only when products arrive or the
			// coroutines are stopped.
			StartCoroutine(SetItems(tab));
		}
	}

	/// <summary>
	/// The string is the StoreKit product identifier. Null and empty values are dropped before any
	/// overlay or request happens.
	/// </summary>
	public void ButtonPressed(string name)
	{
		if (!string.IsNullOrEmpty (name))
		{
			PurchaseProduct(name);
		}
	}

	/// <summary>
	/// Toggles the shop's shadow overlay, which covers the UI while a store request is pending. If
	/// the UI or its shadow is absent, it stores the state and retries every 0.5s through Wait for
	/// as long as the shop stays missing. The retry is scheduled only while this object is active,
	/// since Unity cannot start coroutines on an inactive object.
	/// </summary>
	private void Block (bool isBlock)
	{
		if (swui != null && swui.shadow != null)
		{
			swui.shadow.SetActive (isBlock);
		}
		else
		{
			GameObject shop = GameObject.Find ("Shop(Clone)");
			if (shop != null)
			{
				swui = shop.GetComponent<ShopWindowUI>();
				if (swui != null && swui.shadow != null)
				{
					swui.shadow.SetActive (isBlock);
				}
				else
				{
					prevBlock = isBlock;
					if (gameObject.activeSelf)
					{
						StartCoroutine (Wait ());
					}
				}
			}
			else
			{
				prevBlock = isBlock;
				if (gameObject.activeSelf)
				{
					StartCoroutine (Wait ());
				}
			}
		}
	}

	/// <summary>
	/// Reapplies the stored prevBlock, not the value that was pending when this coroutine was
	/// scheduled.
	/// </summary>
	private IEnumerator Wait ()
	{
		yield return new WaitForSeconds (0.5f);
		Block (prevBlock);
	}
	
	/// <summary>
	/// Sets restore mode before any check, so even when nothing is requested the flag stays true
	/// until the next PurchaseProduct. A restore is only sent when the device is online, payments
	/// are allowed and the product list is loaded; otherwise it returns silently, except when
	/// offline, where a warning appears.
	/// </summary>
	public void RestorePressed()
	{
		restorePressed = true;
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (GetCanMakePayments())
			{
				if (_allProducts != null && _allProducts.Count > 0)
				{
					Block (true);
					RestoreCompletedTransactions();
				}
			}
		}
		else
		{
			WarningPopUp.ShowWarningWindow(true, "NoInternetTitle","NoInternet");
		}
	}

	/// <summary>
	/// Delays the StoreKit setup by 0.1s after Start and then runs it once.
	/// </summary>
	private IEnumerator ConnectToMarket()
	{
		yield return new WaitForSeconds(0.1f);
		InAppCheckFunction();
	}

	/// <summary>
	/// Unlocks the pro tier. Only ProVersionOpen is written to PlayerPrefs here, plus the encoded
	/// string in protected builds. The other SaveShop flags below change in memory only.
	/// </summary>
	public void PurchasePro()
	{
		SaveShop.proVersion = true;
		PlayerPrefs.SetInt("ProVersionOpen", 1);
		if (GUIChooser.protectedVersion)
		{
			string name = "MRAKA";
			string res;
			if (SaveShop.proVersion == true)
			{
				res = string.Empty + 7794;
			}
			else
			{
				res = string.Empty + 5248;
			}
			// The digit string is XORed with a fixed key and Base64-encoded as UTF-8. That result
			// is XORed with a key made of a short prefix plus the alphanumeric part of
			// SystemInfo.deviceName, then Base64-encoded again, so the stored value depends on the
			// device name.
			PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "wibg54f8bBn3E")), "mr5" + Converter(SystemInfo.deviceName))));
		}
		SaveShop.guitarCustomOpen = true;
		SaveShop.bundle1Open = true;
		SaveShop.bundle2Open = true;
		SaveShop.ukulele1Open = true;
		SaveShop.cavaquinho1Open = true;
		SaveShop.bass41Open = true;
		SaveShop.bass51Open = true;
		SaveShop.banjo41Open = true;
		SaveShop.banjo51Open = true;
		SaveShop.balalaika1Open = true;
		SaveShop.guitar71Open = true;
		SaveShop.guitar121Open = true;
		SaveShop.mandolin1Open = true;
		SaveShop.violin1Open = true;
		SaveShop.otherInstr1Open = true;
		SaveShop.guitars1Open = true;
		SaveShop.chordsAllOpen = true;
		SaveShop.openChordsOpen = true;
		SaveShop.powerChordsOpen = true;
		SaveShop.seventhChordsOpen = true;
		SaveShop.aShapeChordsOpen = true;
		SaveShop.eShapeChordsOpen = true;
	}

	/// <summary>
	/// Maps a non-chord product identifier to its SaveShop flags, a PlayerPrefs int key and, in
	/// protected builds, an encoded PlayerPrefs string built the same way as in PurchasePro. An
	/// identifier that matches no case changes nothing.
	/// </summary>
	public void PurchaseTuning(string pack)
	{
		switch (pack)
		{
			case "com.drasaren.guitartuna.guitars":
			SaveShop.guitars1Open = true;
			PlayerPrefs.SetInt("Guitars1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "MRKWE";
				string res;
				if (SaveShop.guitars1Open == true)
				{
					res = string.Empty + 1643;
				}
				else
				{
					res = string.Empty + 6735;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "bu7ibu490BU833")), "93h" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.otherinstruments":
			SaveShop.otherInstr1Open = true;
			PlayerPrefs.SetInt("Other1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "FNIWO";
				string res;
				if (SaveShop.otherInstr1Open == true)
				{
					res = string.Empty + 6436;
				}
				else
				{
					res = string.Empty + 8321;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "ubi580NUgIRE43")), "h5d" + Converter(SystemInfo.deviceName))));
			}
			break;

			// The heavy bundle persists only Bundle1Open.
			case "com.drasaren.guitartuna.heavybundle":
			SaveShop.bundle1Open = true;
			PlayerPrefs.SetInt("Bundle1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "IOGNE";
				string res;
				if (SaveShop.bundle1Open == true)
				{
					res = string.Empty + 5832;
				}
				else
				{
					res = string.Empty + 1347;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "nN480NFno142f")), "rwf" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.openbundle":
			SaveShop.bundle2Open = true;
			PlayerPrefs.SetInt("Bundle2Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "POMMF";
				string res;
				if (SaveShop.bundle2Open == true)
				{
					res = string.Empty + 5325;
				}
				else
				{
					res = string.Empty + 1284;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "NIO7GE31taw25")), "rwe" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			// Same unlocks as PurchasePro. SuccessUnlocking sends the pro identifier to
			// PurchasePro, so this case runs only for direct callers of PurchaseTuning.
			case "com.drasaren.guitartuna.proversion":
			SaveShop.proVersion = true;
			PlayerPrefs.SetInt("ProVersionOpen", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "MRAKA";
				string res;
				if (SaveShop.proVersion == true)
				{
					res = string.Empty + 7794;
				}
				else
				{
					res = string.Empty + 5248;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "wibg54f8bBn3E")), "mr5" + Converter(SystemInfo.deviceName))));
			}
			SaveShop.chordsAllOpen = true;
			SaveShop.openChordsOpen = true;
			SaveShop.powerChordsOpen = true;
			SaveShop.seventhChordsOpen = true;
			SaveShop.aShapeChordsOpen = true;
			SaveShop.eShapeChordsOpen = true;
			SaveShop.guitarCustomOpen = true;
			SaveShop.bundle1Open = true;
			SaveShop.bundle2Open = true;
			SaveShop.ukulele1Open = true;
			SaveShop.cavaquinho1Open = true;
			SaveShop.bass41Open = true;
			SaveShop.bass51Open = true;
			SaveShop.banjo41Open = true;
			SaveShop.banjo51Open = true;
			SaveShop.balalaika1Open = true;
			SaveShop.guitar71Open = true;
			SaveShop.guitar121Open = true;
			SaveShop.mandolin1Open = true;
			SaveShop.violin1Open = true;
			SaveShop.otherInstr1Open = true;
			SaveShop.guitars1Open = true;
			break;

			// Opens every instrument flag in memory, but persists only GuitarCustomOpen and its
			// encoded string.
			case "com.drasaren.guitartuna.custombundle":
			SaveShop.guitarCustomOpen = true;
			SaveShop.bundle1Open = true;
			SaveShop.bundle2Open = true;
			SaveShop.ukulele1Open = true;
			SaveShop.cavaquinho1Open = true;
			SaveShop.bass41Open = true;
			SaveShop.bass51Open = true;
			SaveShop.banjo41Open = true;
			SaveShop.banjo51Open = true;
			SaveShop.balalaika1Open = true;
			SaveShop.guitar71Open = true;
			SaveShop.guitar121Open = true;
			SaveShop.mandolin1Open = true;
			SaveShop.violin1Open = true;
			SaveShop.otherInstr1Open = true;
			SaveShop.guitars1Open = true;
			PlayerPrefs.SetInt("GuitarCustomOpen", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "UGENI";
				string res;
				if (SaveShop.guitarCustomOpen == true)
				{
					res = string.Empty + 1584;
				}
				else
				{
					res = string.Empty + 8383;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "z94tEb8f9Q31")), "huo" + Converter(SystemInfo.deviceName))));
			}
			break;

			// One product opens both the ukulele and cavaquinho flags and writes both PlayerPrefs
			// keys. The encoded string checks only the ukulele flag.
			case "com.drasaren.guitartuna.ukulele":
			SaveShop.ukulele1Open = true;
			SaveShop.cavaquinho1Open = true;
			PlayerPrefs.SetInt("Ukulele1Open", 1);
			PlayerPrefs.SetInt("Cavaquinho1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "OUGNE";
				string res;
				if (SaveShop.ukulele1Open == true)
				{
					res = string.Empty + 1355;
				}
				else
				{
					res = string.Empty + 2833;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "gbaoi3125nlwW")), "ird" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			// Both bass flags are opened and persisted together, while the encoded string uses
			// only bass41Open.
			case "com.drasaren.guitartuna.bass":
			SaveShop.bass41Open = true;
			SaveShop.bass51Open = true;
			PlayerPrefs.SetInt("Bass41Open", 1);
			PlayerPrefs.SetInt("Bass51Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "MIGOE";
				string res;
				if (SaveShop.bass41Open == true)
				{
					res = string.Empty + 5307;
				}
				else
				{
					res = string.Empty + 8421;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "buge3904GEWFf")), "hrs" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.violin":
			SaveShop.violin1Open = true;
			PlayerPrefs.SetInt("Violin1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "FNEOW";
				string res;
				if (SaveShop.violin1Open == true)
				{
					res = string.Empty + 9254;
				}
				else
				{
					res = string.Empty + 9542;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "ubgi4934BUIGEw2")), "w6k" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			// Both banjo flags are set and persisted, and the encoded string follows banjo41Open.
			case "com.drasaren.guitartuna.banjo":
			SaveShop.banjo41Open = true;
			SaveShop.banjo51Open = true;
			PlayerPrefs.SetInt("Banjo41Open", 1);
			PlayerPrefs.SetInt("Banjo51Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "GIMEP";
				string res;
				if (SaveShop.banjo41Open == true)
				{
					res = string.Empty + 2467;
				}
				else
				{
					res = string.Empty + 9631;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "NOINI321nnIWoE")), "kuf" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.balalaika":
			SaveShop.balalaika1Open = true;
			PlayerPrefs.SetInt("Balalaika1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "OPUIW";
				string res;
				if (SaveShop.balalaika1Open == true)
				{
					res = string.Empty + 8932;
				}
				else
				{
					res = string.Empty + 7254;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "bu3o2e32Rfbuan1")), "ifd" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.guitar7":
			SaveShop.guitar71Open = true;
			PlayerPrefs.SetInt("Guitar71Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "CMINO";
				string res;
				if (SaveShop.guitar71Open == true)
				{
					res = string.Empty + 5725;
				}
				else
				{
					res = string.Empty + 9212;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "bu2oie38593BWJO")), "rm6" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.guitar12":
			SaveShop.guitar121Open = true;
			PlayerPrefs.SetInt("Guitar121Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "CWMPI";
				string res;
				if (SaveShop.guitar121Open == true)
				{
					res = string.Empty + 1245;
				}
				else
				{
					res = string.Empty + 1642;
				}
				// This case shares its first XOR key with the mandolin case. The stored strings
				// still differ because the PlayerPrefs key name and the device-name prefix differ.
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "894thb839q3")), "ow7" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.mandolin":
			SaveShop.mandolin1Open = true;
			PlayerPrefs.SetInt("Mandolin1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "RPIMW";
				string res;
				if (SaveShop.mandolin1Open == true)
				{
					res = string.Empty + 7832;
				}
				else
				{
					res = string.Empty + 1943;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "894thb839q3")), "k6s" + Converter(SystemInfo.deviceName))));
			}
			break;
		}
	}

	/// <summary>
	/// Same pattern as PurchaseTuning, applied to the chord packs. SuccessUnlocking calls it for
	/// any identifier containing "chords".
	/// </summary>
	public void PurchaseChords(string pack)
	{
		switch (pack)
		{
			case "com.drasaren.guitartuna.chordsopen":
			SaveShop.openChordsOpen = true;
			PlayerPrefs.SetInt("Chords1Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "OMFPW";
				string res;
				if (SaveShop.openChordsOpen == true)
				{
					res = string.Empty + 5643;
				}
				else
				{
					res = string.Empty + 8432;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "bguie389FGU421")), "92h" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.chordspower":
			SaveShop.powerChordsOpen = true;
			PlayerPrefs.SetInt("Chords2Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "MOWPF";
				string res;
				if (SaveShop.powerChordsOpen == true)
				{
					res = string.Empty + 9333;
				}
				else
				{
					res = string.Empty + 9521;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "uif48H25nUI1W")), "9th" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.chordsseventh":
			SaveShop.seventhChordsOpen = true;
			PlayerPrefs.SetInt("Chords3Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "INOFW";
				string res;
				if (SaveShop.seventhChordsOpen == true)
				{
					res = string.Empty + 4834;
				}
				else
				{
					res = string.Empty + 8342;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "gu740BEGU3225g")), "5j7" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.chordsashape":
			SaveShop.aShapeChordsOpen = true;
			PlayerPrefs.SetInt("Chords4Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "FNIQO";
				string res;
				if (SaveShop.aShapeChordsOpen == true)
				{
					res = string.Empty + 1702;
				}
				else
				{
					res = string.Empty + 6891;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "gfwuib298nBUG")), "5f9" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			case "com.drasaren.guitartuna.chordseshape":
			SaveShop.eShapeChordsOpen = true;
			PlayerPrefs.SetInt("Chords5Open", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "FWNOW";
				string res;
				if (SaveShop.eShapeChordsOpen == true)
				{
					res = string.Empty + 9632;
				}
				else
				{
					res = string.Empty + 1572;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "GEUbi39bUbfuei3")), "e8n" + Converter(SystemInfo.deviceName))));
			}
			break;
			
			// Duplicates PurchasePro for callers that pass the pro identifier here directly.
			case "com.drasaren.guitartuna.proversion":
			SaveShop.proVersion = true;
			PlayerPrefs.SetInt("ProVersionOpen", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "MRAKA";
				string res;
				if (SaveShop.proVersion == true)
				{
					res = string.Empty + 7794;
				}
				else
				{
					res = string.Empty + 5248;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "wibg54f8bBn3E")), "mr5" + Converter(SystemInfo.deviceName))));
			}
			SaveShop.chordsAllOpen = true;
			SaveShop.openChordsOpen = true;
			SaveShop.powerChordsOpen = true;
			SaveShop.seventhChordsOpen = true;
			SaveShop.aShapeChordsOpen = true;
			SaveShop.eShapeChordsOpen = true;
			SaveShop.guitarCustomOpen = true;
			SaveShop.bundle1Open = true;
			SaveShop.bundle2Open = true;
			SaveShop.ukulele1Open = true;
			SaveShop.cavaquinho1Open = true;
			SaveShop.bass41Open = true;
			SaveShop.bass51Open = true;
			SaveShop.banjo41Open = true;
			SaveShop.banjo51Open = true;
			SaveShop.balalaika1Open = true;
			SaveShop.guitar71Open = true;
			SaveShop.guitar121Open = true;
			SaveShop.mandolin1Open = true;
			SaveShop.violin1Open = true;
			SaveShop.otherInstr1Open = true;
			SaveShop.guitars1Open = true;
			break;

			// Opens all five chord packs in memory, but writes only ChordsAllOpen and its encoded
			// string to PlayerPrefs.
			case "com.drasaren.guitartuna.chordsall":
			SaveShop.chordsAllOpen = true;
			SaveShop.openChordsOpen = true;
			SaveShop.powerChordsOpen = true;
			SaveShop.seventhChordsOpen = true;
			SaveShop.aShapeChordsOpen = true;
			SaveShop.eShapeChordsOpen = true;
			PlayerPrefs.SetInt("ChordsAllOpen", 1);
			if (GUIChooser.protectedVersion)
			{
				string name = "FIPON";
				string res;
				if (SaveShop.chordsAllOpen == true)
				{
					res = string.Empty + 9754;
				}
				else
				{
					res = string.Empty + 8352;
				}
				PlayerPrefs.SetString(name, Base64Encode(Xoring(Base64Encode(Xoring(res, "by497BUIFE324")), "3h7" + Converter(SystemInfo.deviceName))));
			}
			break;
		}
	}

	/// <summary>
	/// Subscribes first and requests second, so the list handler is attached before StoreKit can
	/// answer. Each call adds another lambda, and Start triggers it once.
	/// </summary>
	private void InAppCheckFunction()
	{
		InAppStart();
		if (GetCanMakePayments())
		{
			GetProductData();
		}
	}
	
	private void InAppStart()
	{
		// An anonymous handler cannot be removed later, so OnDisable leaves it attached. It
		// replaces the static list on every product list event.
		StoreKitManager.productListReceivedEvent += (List<StoreKitProduct> allProducts) =>
		{
			Debug.Log("received total products: " + allProducts.Count);
			_allProducts = allProducts;
		};
	}
	
	private bool GetCanMakePayments()
	{
		canMakePayments = StoreKitBinding.canMakePayments();
		Debug.Log("StoreKit canMakePayments: " + canMakePayments);
		return canMakePayments;
	}
	
	/// <summary>
	/// Asks for all identifiers at once. The answer arrives asynchronously through
	/// productListReceivedEvent or productListRequestFailedEvent.
	/// </summary>
	private void GetProductData()
	{
		StoreKitBinding.requestProductData(productIdentifiers);
	}

	/// <summary>
	/// Removes every character outside ASCII letters and digits. For example, "My iPad-2" becomes
	/// "MyiPad2".
	/// </summary>
	private string Converter(string name)
	{
		string pattern = "[^0-9a-zA-Z]";
		return Regex.Replace(name, pattern, string.Empty);
	}

	/// <summary>
	/// XORs each character with the key character at the same index modulo the key length, so the
	/// output has the same length as the text, and applying the same key twice gives back the
	/// input. For example, text "ab" with key "x" gives chars 97^120=25 and 98^120=26. The key must
	/// be non-empty, or the modulo divides by zero.
	/// </summary>
	private string Xoring(string text, string key)
	{
		StringBuilder res = new StringBuilder();
		for (int i = 0; i < text.Length; i++)
		{
			res.Append((char) (text[i] ^ key[i%key.Length]));
		}
		return res.ToString();
	}

	/// <summary>
	/// Null passes through as null. Otherwise the UTF-8 bytes are Base64-encoded, so XORed
	/// characters above 127 take more than one byte.
	/// </summary>
	private string Base64Encode(string plainText)
	{
		if (plainText == null)
		{
			return null;
		}
		
		var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}

	/// <summary>
	/// Inverse of Base64Encode. Convert.FromBase64String throws FormatException on malformed input.
	/// </summary>
	private string Base64Decode(string base64EncodedData)
	{
		if (base64EncodedData == null)
		{
			return null;
		}
		
		var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}

	/// <summary>
	/// Creates the receipt checker before restoring so restored transactions can be validated, and
	/// checks payment permission again right before calling StoreKit.
	/// </summary>
	private void RestoreCompletedTransactions()
	{
		if (decodeiOS == null)
		{
			decodeiOS = new DecodeiOS();
		}
		if (GetCanMakePayments() && decodeiOS != null)
		{
			StoreKitBinding.restoreCompletedTransactions();
		}
	}

	/// <summary>
	/// Clears restore mode so this purchase gets its popup and analytics. It raises the overlay
	/// before the request, and the overlay stays up until a success, fail, cancel or
	/// receipt-rejection handler lowers it. The quantity is always 1.
	/// </summary>
	private void PurchaseProduct(string name)
	{
		restorePressed = false;
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			Block (true);
			if (decodeiOS == null)
			{
				decodeiOS = new DecodeiOS();
			}
			if (decodeiOS != null)
			{
				StoreKitBinding.purchaseProduct (name, 1);
			}
			else if (decodeiOS == null)
			{
				WarningPopUp.ShowWarningWindow(true, "Error 93064I","Can not make purchase;");
			}
		}
		else
		{
			WarningPopUp.ShowWarningWindow(true, "NoInternetTitle","NoInternet");
		}
	}

	/// <summary>
	/// The order matters: flags are set and PlayerPrefs saved first, then the tuning window is
	/// removed and the overlay lowered, and only then does the user see the popup.
	/// </summary>
	private void PurchaseSuccess(string nameProd)
	{
		Debug.Log ("PURCHASE SUCCESS");
		wasPurchase = true;
		SuccessUnlocking(nameProd);
		SuccessDistroyTuningList(nameProd);
		Block (false);
		SuccessPopUpAndEvents(nameProd);
	}

	/// <summary>
	/// Routes by identifier. The exact pro id goes to PurchasePro, ids containing "chords" (such as
	/// "com.drasaren.guitartuna.chordspower") go to PurchaseChords, and everything else (such as
	/// "com.drasaren.guitartuna.banjo") goes to PurchaseTuning. PlayerPrefs.Save then flushes the
	/// writes to disk.
	/// </summary>
	private void SuccessUnlocking(string nameProd)
	{
		if (nameProd == "com.drasaren.guitartuna.proversion")
		{
			PurchasePro();
		}
		else if (!nameProd.Contains("chords"))
		{
			PurchaseTuning(nameProd);
		}
		else
		{
			PurchaseChords(nameProd);
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Only non-chord purchases destroy the current tuning window. Chord purchases leave it in
	/// place.
	/// </summary>
	private void SuccessDistroyTuningList(string nameProd)
	{
		if (!nameProd.Contains("chords"))
		{
			if (SingletonBehaviour<GUIChooser>.Instance.root != null)
			{
				Transform tuningWindow = SingletonBehaviour<GUIChooser>.Instance.root.tuningWindow;
				if (tuningWindow != null)
				{
					Destroy(tuningWindow.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// During a restore, each returning product only has its price label disabled, with no popup or
	/// analytics. The price label update runs in both modes.
	/// </summary>
	private void SuccessPopUpAndEvents(string nameProd)
	{
		if (!restorePressed)
		{
			if (!nameProd.Contains("chords"))
			{
				WarningPopUp.ShowWarningWindow(true, "PurchaseSuccessTitle", "PurchaseSuccess");
			}
			else
			{
				WarningPopUp.ShowWarningWindow(true, "PurchaseSuccessTitle", "PurchaseSuccess2");
			}
		}
		if (swui != null)
		{
			swui.DisablePriceForItem (nameProd);
		}
		if (!restorePressed)
		{
			SendEvents (nameProd);
			SendFacebookEvents(nameProd);
			SendGABusinessEvent(nameProd);
		}
	}

	/// <summary>
	/// Reports the bought identifier to Flurry under the "Purchased bundles" event.
	/// </summary>
	private void SendEvents(string nameProd)
	{
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Purchased bundles", "Bundles", string.Empty+nameProd);
	}

	private void SendFacebookEvents(string nameProd)
	{
	}

	/// <summary>
	/// Finds the product in the loaded list and sends its price to GameAnalytics in hundredths of
	/// the currency unit, truncated by the int cast. For example, a price of 2.5 is sent as 250.
	/// The event is skipped while offline and when DecodeiOS reports a testing environment.
	/// </summary>
	private void SendGABusinessEvent(string nameProd)
	{
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			StoreKitProduct product;
			for (int i = 0; i < _allProducts.Count; i++)
			{
				if (_allProducts[i].productIdentifier == nameProd)
				{
					product = _allProducts[i];
					if (product != null)
					{
						float price = PriceConverter.Convert(string.Empty + product.price);
						if (decodeiOS != null && !decodeiOS.isTesting())
						{
							API.Business.NewEvent(product.productIdentifier, product.currencyCode, (int)(price * 100));
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// Runs when the receipt check rejects a transaction. It logs and reports the value from
    /// decodeiOS to Flurry and GameAnalytics, lowers the overlay and shows the purchase-failed
    /// popup with the ".hack" message key.
    /// </summary>
    private void PurchaseHacked()
    {
		if (decodeiOS != null)
		{
			Debug.Log ("PURCHASE HA "+decodeiOS.riuarbzg5d1());	
		}
		else
		{
			Debug.Log ("PURCHASE HA D");
		}
        Block(false);
		if (decodeiOS != null)
		{
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("Purchased bundles", "Hack", string.Empty + decodeiOS.riuarbzg5d1 ());
		}
		if (decodeiOS != null)
		{
			API.Design.NewEvent("Hack " + decodeiOS.riuarbzg5d1());
		}
		WarningPopUp.ShowWarningWindow(true, "PurchaseFailTitle", ".hack");
	}

	/// <summary>
	/// Every failure path lowers the overlay before the popup. Otherwise the shadow from
	/// PurchaseProduct would keep blocking the shop.
	/// </summary>
	private void PurchaseFail(string error)
	{
		Debug.Log ("PURCHASE FAIL");
		Block (false);
		WarningPopUp.ShowWarningWindow(true, "PurchaseFailTitle", error);
	}

	/// <summary>
	/// Same as PurchaseFail, but with the cancel title. The StoreKit error text becomes the popup
	/// body.
	/// </summary>
	private void PurchaseCancel(string error)
	{
		Debug.Log ("PURCHASE CANCEL");
		Block (false);
		WarningPopUp.ShowWarningWindow(true, "PurchaseCancelTitle", error);
	}

	/// <summary>
	/// Ends a restore that StoreKit reported as failed. The overlay from RestorePressed is lowered
	/// here.
	/// </summary>
	private void RestoreFail(string error)
	{
		Debug.Log ("RESTORE FAIL");
		Block (false);
		WarningPopUp.ShowWarningWindow(true, "RestoreFailTitle", error);
	}

	/// <summary>
	/// Fires once the whole restore finishes. Unlocking for individual items happens earlier, in
	/// purchaseSuccessfulE, for each transaction that reaches it.
	/// </summary>
	private void RestoreSuccess()
	{
		Debug.Log ("RESTORE SUCCESS");
		wasPurchase = true;
		Block (false);
		WarningPopUp.ShowWarningWindow(true, "RestoreSuccessTitle", "RestoreSuccess");
	}

	/// <summary>
	/// The named handlers are subscribed while the object is enabled and removed in OnDisable, so a
	/// disabled instance receives no purchase callbacks. Each subscription here must have a
	/// matching removal there, or a handler could be added twice.
	/// </summary>
	private void OnEnable()
	{
		StoreKitManager.productPurchaseAwaitingConfirmationEvent += productPurchaseAwaitingConfirmationE;
		StoreKitManager.purchaseSuccessfulEvent += purchaseSuccessfulE;
		StoreKitManager.purchaseCancelledEvent += purchaseCancelledE;
		StoreKitManager.purchaseFailedEvent += purchaseFailedE;
		
		StoreKitManager.productListReceivedEvent += productListReceivedE;
		StoreKitManager.productListRequestFailedEvent += productListRequestFailedE;
		StoreKitManager.restoreTransactionsFailedEvent += restoreTransactionsFailedE;
		StoreKitManager.restoreTransactionsFinishedEvent += restoreTransactionsFinishedE;
		StoreKitManager.paymentQueueUpdatedDownloadsEvent += paymentQueueUpdatedDownloadsE;
	}

	private void OnDisable()
	{
		StoreKitManager.productPurchaseAwaitingConfirmationEvent -= productPurchaseAwaitingConfirmationE;
		StoreKitManager.purchaseSuccessfulEvent -= purchaseSuccessfulE;
		StoreKitManager.purchaseCancelledEvent -= purchaseCancelledE;
		StoreKitManager.purchaseFailedEvent -= purchaseFailedE;
		
		StoreKitManager.productListReceivedEvent -= productListReceivedE;
		StoreKitManager.productListRequestFailedEvent -= productListRequestFailedE;
		StoreKitManager.restoreTransactionsFailedEvent -= restoreTransactionsFailedE;
		StoreKitManager.restoreTransactionsFinishedEvent -= restoreTransactionsFinishedE;
		StoreKitManager.paymentQueueUpdatedDownloadsEvent -= paymentQueueUpdatedDownloadsE;
	}

	/// <summary>
	/// Logs only. Storing the list is done by the lambda added in InAppStart.
	/// </summary>
	private void productListReceivedE(List<StoreKitProduct> productList)
	{
		Debug.Log("productListReceivedEvent. total products received: " + productList.Count);
		foreach (StoreKitProduct product in productList)
		{
			Debug.Log(product.ToString() + "\n");
		}
	}

	/// <summary>
	/// Keeps the error text in the static shopText for other code to show.
	/// </summary>
	private void productListRequestFailedE(string error)
	{
		Debug.Log("productListRequestFailed: " + error);
		shopText = error;
	}

	private void purchaseFailedE(string error)
	{
		Debug.Log("purchase failed with error: " + error);
		PurchaseFail(error);
	}

	private void purchaseCancelledE(string error)
	{
		Debug.Log("purchase cancelled with error: " + error);
		PurchaseCancel(error);
	}

	private void productPurchaseAwaitingConfirmationE(StoreKitTransaction transaction)
	{
		Debug.Log("productPurchaseAwaitingConfirmationEvent: " + transaction);
	}

	/// <summary>
	/// There are three outcomes. A valid receipt for the identifier unlocks the product, a missing
	/// checker shows a generic error popup, and a rejected receipt goes to PurchaseHacked.
	/// </summary>
	private void purchaseSuccessfulE(StoreKitTransaction transaction)
	{
		Debug.Log("purchased product: " + transaction);
		if (decodeiOS != null && decodeiOS.isLegitPurchase(transaction.base64EncodedTransactionReceipt, transaction.productIdentifier))
		{
			PurchaseSuccess(transaction.productIdentifier);
		}
		else if (decodeiOS == null)
		{
			WarningPopUp.ShowWarningWindow(true, "Error 90533I","Error");
		}
		else
		{
			PurchaseHacked();
		}
	}

	private void restoreTransactionsFailedE(string error)
	{
		Debug.Log("restoreTransactionsFailed: " + error);
		RestoreFail(error);
	}

	/// <summary>
	/// Calls tm on the SaveShop component of the GUIChooser object before reporting success, then
	/// shows the restore-success popup.
	/// </summary>
	private void restoreTransactionsFinishedE()
	{
		Debug.Log("restoreTransactionsFinished");
		SaveShop saveShop = GameObject.Find("GUIChooser").GetComponent<SaveShop>();
		if (saveShop != null)
		{
			saveShop.tm();
		}
		RestoreSuccess();
	}

	/// <summary>
	/// Logs each StoreKit download update and does nothing else with them.
	/// </summary>
	private void paymentQueueUpdatedDownloadsE(List<StoreKitDownload> downloads)
	{
		Debug.Log("paymentQueueUpdatedDownloadsEvent: ");
		foreach (StoreKitDownload dl in downloads)
		{
			Debug.Log(dl);
		}
	}
}
