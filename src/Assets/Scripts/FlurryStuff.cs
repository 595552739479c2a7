using UnityEngine;
using System.Collections.Generic;

public class FlurryStuff : SingletonBehaviour<FlurryStuff> { 

	private bool initCompleted = false;

	private void Awake(){
		RegisterSingleton ();
	}

	public void Init(){
		Debug.Log ("Flu Start");
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			#if UNITY_IPHONE
			FlurryAnalytics.startSession ("YOUR_FLURRY_IOS_API_KEY");
			FlurryAnalytics.setSessionReportsOnCloseEnabled(true);
			#elif UNITY_ANDROID
			FlurryAndroid.getSingleton().setApplicationContext(this.Context);
			FlurryAndroid.getSingleton().setLogEnabled(false);
			FlurryAndroid.getSingleton().setCaptureUncaughtExceptions(true);
			FlurryAndroid.getSingleton().setSessionReportsOnCloseEnabled(true);
			FlurryAndroid.getSingleton().setLogEnabled(true);
			FlurryAndroid.getSingleton().setLogLevel(LogLevel.ALL);
			FlurryAndroid.getSingleton().setReportLocation(true);
			FlurryAndroid.getSingleton().setContinueSessionMillis(10000);
			FlurryAndroid.getSingleton().startSession ("YOUR_FLURRY_ANDROID_API_KEY");
		
			#endif
			initCompleted = true;
			Debug.Log ("Flu Completed");
		} else {
			Debug.Log("No internet - Flu");
		}
	}

	void OnDestroy(){
		#if UNITY_ANDROID
		FlurryAndroid.onEndSession(this.Context);
		#endif
	}

	public void SendToFlurry(string message){
		if (initCompleted) {
			#if UNITY_IPHONE
			FlurryAnalytics.logEvent (message, false);
			#elif UNITY_ANDROID
			FlurryAndroid.getSingleton ().logEvent (message, false);
			#endif
		}
	}

	public void SendToFlurry(string message, string parameter, string str){
		if (initCompleted) {
			Dictionary<string, string> dico = new Dictionary<string, string>();
			dico.Add(parameter, str);
			#if UNITY_IPHONE
			FlurryAnalytics.logEventWithParameters (message, dico, false);
			#elif UNITY_ANDROID
			FlurryAndroid.getSingleton().logEventWithParameters(message, dico, false);
			#endif
		}
	}
}
