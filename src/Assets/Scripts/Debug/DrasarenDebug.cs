/*
 * Wraps Unity's Debug logging so each message is prefixed with seconds since startup, and each
 * call compiles away unless DRASAREN_DEBUG_LOGGING is defined.
 */
using UnityEngine;

public static class DrasarenDebug
{
	/// <summary>
	/// Because of Conditional, when the symbol is undefined the call is removed at the call site,
	/// so argument expressions are not evaluated either.
	/// </summary>
	[System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
	public static void Log( string message ) {
		message = AddTimeStamp (message);
		Debug.Log (message);
	}
	[System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
	public static void Log( string message, Object context) {
		message = AddTimeStamp (message);
		Debug.Log (message, context);
	}
	[System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
	public static void LogWarning( string message ) {
		message = AddTimeStamp (message);
		Debug.LogWarning (message);
	}
	[System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
	public static void LogWarning( string message, Object context ) {
		message = AddTimeStamp (message);
		Debug.LogWarning (message, context);
	}
	[System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
	public static void LogError( string message ) {
		message = AddTimeStamp (message);
		Debug.LogError (message);
	}
	[System.Diagnostics.Conditional("DRASAREN_DEBUG_LOGGING")]
	public static void LogError( string message, Object context ) {
		message = AddTimeStamp (message);
		Debug.LogError (message, context);
	}

	private static string AddTimeStamp(string message)
	{
		// Real time to three decimals, e.g. 12.3456 seconds gives "[12.346] message".
		return string.Format ("[{0:F3}] {1}", Time.realtimeSinceStartup, message);
	}
}
