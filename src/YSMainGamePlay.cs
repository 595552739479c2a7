/*
 * Loads a song's resources in a coroutine on the shared CoroutineRunner, then passes the song to
 * the main gameplay controller. loadingSong stays true while this runs, and LoadingSongFailed is
 * set when the data is still incomplete once loading stops.
 */
using System.Collections;
using UnityEngine;

public class YSMainGamePlay : MonoBehaviour
{
	public bool loadingSong;

	private SongData currentSong;

	public bool LoadingSongFailed { get; private set; }

	private void Awake()
	{
		LoadingSongFailed = false;
	}

	public void Init(SongData song)
	{
		currentSong = song;
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(PlaySong(currentSong));
	}

	public IEnumerator PlaySong(SongData data)
	{
		loadingSong = true;
		LoadingSongFailed = false;
		// The manager's memory cleanup, given this song's id, finishes before any download starts.
		yield return SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(SingletonBehaviour<SongDataManager>.Instance.CleanUpAllSongDataFromMemory(data.SongId));
		// A download starts only if the data is neither complete nor already loading, so a running
		// load is not begun twice.
		if (!data.AllDataLoaded && !data.IsLoading())
		{
			data.DownloadResources();
		}
		while (data.IsLoading())
		{
			yield return null;
		}
		if (!data.AllDataLoaded)
		{
			Debug.Log("Could not load the song, try again!");
			loadingSong = false;
			LoadingSongFailed = true;
		}
		else
		{
			MainGameplayController mainGameplayController = SingletonBehaviour<MainGameplayController>.Instance;
			mainGameplayController.SetSongData(data, null);
			mainGameplayController.EnterMainGameplay(false, true);
			loadingSong = false;
		}
	}
}
