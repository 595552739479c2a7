/*
 * Sets the static isConnection flag at startup. If the device reports no reachability, the flag is
 * false. Otherwise, after a 3-second wait, a ping that finishes within 5 seconds sets it true. If
 * the ping times out, an HTTP request runs instead, and its success decides the flag.
 */
using UnityEngine;
using System.Collections;

public class InternetChecker : MonoBehaviour {

	public static bool isConnection = false;

	// Use this for initialization
	void Start () {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			isConnection = false;
		} else {
			StartCoroutine(TestConnection());
		}
	}
	
	IEnumerator TestConnection()
	{
		yield return new WaitForSeconds(3.0f);
		float timeTaken = 0;
		float maxTime = 5.0f;
		Ping testPing = new Ping("74.125.228.238");
		while (!testPing.isDone)
		{
			// Elapsed time is the sum of frame deltas, so the 5-second limit counts played frames;
			// going over it stops polling.
			timeTaken += Time.deltaTime;
			if (timeTaken > maxTime)
			{
				isConnection = false;
				break;
			}
			yield return null;
		}
		
		if (timeTaken <= maxTime)
		{
			isConnection = true;
		}
		else if(!isConnection)
		{
			// This is reached only after a timeout, because the loop sets the flag false before it
			// breaks.
			StartCoroutine(TestConnectionAndroid());
		}
		
		yield return null;
	}
	
	IEnumerator TestConnectionAndroid()
	{
		yield return new WaitForSeconds(3.0f);
		WWW internet = new WWW("http://www.google.com");
		yield return internet;
		if (string.IsNullOrEmpty(internet.error)){
			isConnection = true;
		}
		else{
			isConnection = false;
		}
		internet.Dispose();
	}
}
