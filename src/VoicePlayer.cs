using System.Collections;
using UnityEngine;

// The spoken comment of the end screen: scene "VoiceStuff", loaded beside the song screens, plays the clip at
// index after wait seconds and goes away when it ends, or when isVoice is cleared to stop it.
[RequireComponent(typeof(AudioSource))]
public class VoicePlayer : MonoBehaviour
{
	public static bool isVoice;
	public static int index;
	public static float wait;

	public AudioClip[] voices;

	IEnumerator Start()
	{
		isVoice = true;
		yield return new WaitForSeconds(wait);
		AudioSource source = GetComponent<AudioSource>();
		// index must lie within voices.
		source.clip = voices[index];
		// Clearing isVoice during the wait skips playback; the object is still destroyed below.
		if (isVoice)
		{
			source.Play();
		}
		while (isVoice && source.isPlaying)
		{
			yield return null;
		}
		source.Stop();
		isVoice = false;
		Destroy(gameObject);
	}
}
