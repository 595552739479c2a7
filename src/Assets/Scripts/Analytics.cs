using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;

public class Analytics{
	#if UNITY_IPHONE
	[DllImport("__Internal")]
	public static extern String GetDFID();
	#endif

	public void SendTrackingInfo(MonoBehaviour ctx, string url, string medium){
		string identifier = GetIdentifier ();
		if (!String.IsNullOrEmpty (identifier)) {
			
			Dictionary<string,string> headers = new Dictionary<string, string>();
			headers.Add("Content-type", "application/json");
			string content = "{\"identifier\":\"" +identifier+ "\", \"medium\":\"" +medium+ "\"}";
			byte [] dataBytes = Encoding.UTF8.GetBytes(content);
			ctx.StartCoroutine (Send ("https://api.musicapp.example/tuner/install", dataBytes, headers, url));
		} else {
			Application.OpenURL (url);
		}
	}

	public static string GetIdentifier()
	{
		string uuid = null;
		#if UNITY_IPHONE
		uuid = GetDFID();
		#endif
		return uuid;
	}

	IEnumerator Send(string url, byte[] dataBytes, Dictionary<string,string> headers, string secondUrl)
	{
		using (WWW www = new WWW (url, dataBytes, headers)) {
			yield return www;
			if (String.IsNullOrEmpty (www.error)) {
				Debug.Log ("Send Done");
			} else {
				Debug.Log ("Send Fail " + www.error);
			}
			if (!String.IsNullOrEmpty (secondUrl)) {
				Application.OpenURL (secondUrl);
			}
		}
	}

}
