using UnityEngine;

public class KillGameAudioRecorder : MonoBehaviour
{
#if UNITY_ANDROID && !UNITY_EDITOR
	public void OnCheckAudioPermissionCallback( string str )
	{
		WarningPopUp.ShowWarningWindow(true, "audioProblemTitle", str);
	}
#endif
}
