/*
 * Holds the app-wide A/B text overrides in the static listABText, where an empty string means "no
 * override" and other scripts read it, such as MainSkillTest for the songs label. Awake registers
 * the single instance. When the language is English, Start posts to the init endpoint, and a
 * successful reply with status 200 copies each field named after an ABText member into the
 * dictionary. SendClick posts a click carrying the module's text as its id only when that text is
 * non-empty, then opens the follow-up URL after the request ends; otherwise it opens the URL at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using MiniJSON;

public class ABTests : MonoBehaviour {
	/// <summary>
	/// Every ABText member that callers index needs a key here, because the indexer throws
	/// KeyNotFoundException for a missing key. String.Empty is the "not overridden" marker that
	/// readers compare against.
	/// </summary>
	public static Dictionary<ABText, string> listABText = new Dictionary<ABText, string>(){
		{ABText.GUITAR_TUNED_TEXT, String.Empty},
		{ABText.GUITAR_TUNED_LINK, String.Empty},
		{ABText.PRIVAREN_BUTTON_1, String.Empty},
		{ABText.PRIVAREN_BUTTON_2, String.Empty},
		{ABText.PRIVAREN_HEADLINE, String.Empty},
		{ABText.PRIVAREN_BENEFIT_1, String.Empty},
		{ABText.PRIVAREN_BENEFIT_2, String.Empty},
		{ABText.PRIVAREN_BENEFIT_3, String.Empty},
		{ABText.PRIVAREN_PERSUASIVE, String.Empty},
		{ABText.PRIVAREN_FEATURED, String.Empty},
		{ABText.SONGS_TEXT, String.Empty},
		{ABText.PRIVAREN_TAB, String.Empty},
		{ABText.FEATURED, String.Empty},
		{ABText.TUNING, String.Empty},
		{ABText.OPEN_TAB, String.Empty},
		{ABText.INTRO, String.Empty},
		{ABText.MADE_BY, String.Empty},
		{ABText.SES, String.Empty},
		{ABText.STES, String.Empty}
	};

	private static ABTests _instance = null;

	/// <summary>
	/// If more than one ABTests exists, the last one to wake wins. GetInstance returns null before
	/// any Awake has run.
	/// </summary>
	private void Awake()
	{
		_instance = this;
	}

	void Start(){
		Dictionary<string,string> headers = new Dictionary<string, string>();
		// A non-null body, even these ten zero bytes, makes WWW send a POST instead of a GET.
		byte[] dataByte = new byte[10];
		if (Localization.language == "English") {
			StartCoroutine (SendInitRequest ("https://api.musicapp.example/tuner/ab", dataByte, headers));
		}
	}

	public static ABTests GetInstance() {
		return _instance;
	}

	/// <summary>
	/// Matching uses the exact enum member name, so a reply key "INTRO" sets ABText.INTRO. The cast
	/// needs a string value, and a value of another JSON type throws.
	/// </summary>
	void changeText(Dictionary<string, object> responseDict){
		foreach(ABText abValue in Enum.GetValues(typeof(ABText))){
			if (responseDict.ContainsKey(abValue.ToString()) ) {
				listABText [abValue] = (String)responseDict [abValue.ToString ()];
			}
		}
	}

	/// <summary>
	/// status stays 0 when the text is not valid JSON, is not a JSON object or has no "status" key.
	/// Errors from Deserialize or Convert are swallowed, so in all of these cases the texts stay
	/// unchanged. For example, {"status":200,"INTRO":"Hi"} gives status 200 and sets INTRO to "Hi".
	/// </summary>
	void processAPIReply(string text)
	{
		object jsonResponse = null;
		Dictionary<string, object> responseDict = null;

		int status = 0;

		try
		{ 
			jsonResponse = Json.Deserialize(text);
			if (jsonResponse != null)
			{
				responseDict = jsonResponse as Dictionary<string, object>;
				if(responseDict != null)
				{
					if(responseDict.ContainsKey("status"))
					{
						status = Convert.ToInt32( responseDict["status"] );
					}
				}
			}
		}
		catch
		{
		}

		if (status == 200) {
			changeText (responseDict);
		}
	}

	/// <summary>
	/// The module's override text doubles as the click id, so a module with no override sends
	/// nothing and only opens secondUrl, if one is given.
	/// </summary>
	public void SendClick(ABText module, string secondUrl, bool analytics){
		if (listABText [module] != string.Empty) {
			Dictionary<string,string> headers = new Dictionary<string, string>();
			Dictionary<string,string> JSON = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			JSON ["id"] = listABText [module];
			// medium and identifier are added only when analytics is requested and Analytics
			// returns a non-empty identifier.
			if (analytics) {
				string identifier = Analytics.GetIdentifier ();
				if (!String.IsNullOrEmpty (identifier)) {
					JSON ["medium"] = module.ToString();
					JSON ["identifier"] = identifier;
				}
			}
			string dataStr = Json.Serialize (JSON);
			byte[] dataByte = Encoding.UTF8.GetBytes(dataStr);
			StartCoroutine (SendClickRequest ("https://api.musicapp.example/tuner/click", dataByte, headers, secondUrl));

		} else if (!String.IsNullOrEmpty (secondUrl)) {
			Application.OpenURL (secondUrl);
		}
	}

	/// <summary>
	/// secondUrl opens once the request finishes, whether or not it failed.
	/// </summary>
	IEnumerator SendClickRequest(string url, byte[] dataBytes, Dictionary<string, string> headers, string secondUrl){
		using (WWW www = new WWW (url, dataBytes, headers)) {
			yield return www;
			if (!String.IsNullOrEmpty (secondUrl)) {
				Application.OpenURL (secondUrl);
			}
		}
	}

	IEnumerator SendInitRequest(string url, byte[] dataBytes, Dictionary<string, string> headers){
		using (WWW www = new WWW (url, dataBytes, headers)) {
			yield return www;
			// Replies are parsed only when there is no transport error.
			if (String.IsNullOrEmpty (www.error)) {
				processAPIReply (www.text);
			}
		}
	}
}
