/*
 * Keeps the lists of available songs, split into syllabus songs and skill-test songs. It fills
 * them by downloading and parsing a JSON song list on Awake or on request, or from lists handed in
 * by callers. Downloads run as coroutines on the CoroutineRunner singleton, and
 * RefreshingSongsFromServer prevents two refreshes from overlapping. Before reloading, each song's
 * downloaded data is released and unused assets are unloaded. Lookup by id and the audio switch
 * cover the syllabus list only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class SongDataManager : SingletonBehaviour<SongDataManager> {

	public const string		PrivarenTestSongsURL = "https://songs.example/GuitarTunaTestSongs/";
	public const string		audioFileExt = ".mp3";

	public delegate void SongDataManagerCallback<T>(T parameter);
	public static event SongDataManagerCallback<bool> OnSongListUpdate;

	public bool RefreshingSongsFromServer { get; private set; }

	private List<SongData>	sillabusSongs;
	private List<SongData>	skilltestSongs;

	#region UnityFunctions
	void Awake() {
		RefreshingSongsFromServer = false;

		sillabusSongs = new List<SongData>();
		skilltestSongs = new List<SongData>();

		// Starts the first download before RegisterSingleton, so the CoroutineRunner singleton
		// must already be registered.
		RefreshSongListFromServer();

		RegisterSingleton();
	}

	void OnDestroy() {
		UnregisterSingleton();
	}
	#endregion

	public void RefreshSongListFromServer() {
		if (RefreshingSongsFromServer) {
			return;
		}
		// StartCoroutine runs the coroutine synchronously up to its first yield. The nested
		// cleanup therefore frees every song's data before ClearSongDefinitions empties the lists.
		// Clearing first would leave the cleanup with nothing to free.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadSongListFromServer()); // cleans up the songs' data before it yields
		ClearSongDefinitions();
	}

	private void ClearSongDefinitions() {
		sillabusSongs.Clear();
		skilltestSongs.Clear();
	}

	private IEnumerator DownloadSongListFromServer() {
		RefreshingSongsFromServer = true;

		// Unload unused songs
		yield return SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(CleanUpAllSongDataFromMemory());
		ClearSongDefinitions();

		using (WWW www = new WWW(PrivarenSettings.MakeUrlUniqueToPreventCaching(PrivarenTestSongsURL + "SongList.json"))) {
			yield return www;
			// On a failed request or an unparsable list, both lists stay empty after the earlier
			// clear. The flag below is reset in either case.
			if (string.IsNullOrEmpty(www.error) && www.text != null) {
				var parsed = Json.Deserialize(www.text) as List<object>;
				if (parsed != null)
					ParseSongs(parsed, sillabusSongs, skilltestSongs);
			} else {
				Debug.LogWarning("Failed to refresh songs from server, error: " + www.error);
			}
		}

		RefreshingSongsFromServer = false;
	}
		
	/// <summary>
	/// Merges into the current syllabus list without raising OnSongListUpdate. GetSong searches
	/// only syllabus songs, so a song already in the list is skipped. Parsed skill-test songs are
	/// added to the syllabus list, and the skill-test list is left untouched.
	/// </summary>
	public void ParseAndAppendSyllabusSongs(List<object> songsList) {
		var tempSyllabusSongRegistry = new List<SongData>();
		var tempSkilltestSongRegistry = new List<SongData>();

		ParseSongs(songsList, tempSyllabusSongRegistry, tempSkilltestSongRegistry);

		// Syllabus songs need to be checked for duplicates, since later versions of them can come from different tempos in Syllabus
		foreach (var song in tempSyllabusSongRegistry) {
			if (GetSong(song.SongId) == null) {
				sillabusSongs.Add(song);
			}
		}

		foreach (var song in tempSkilltestSongRegistry) {
			// We don't know if them all are already added, so let's check for duplicates
			if (GetSong(song.SongId) == null) {
				sillabusSongs.Add(song);
				// NOTE: Special case, We should not access _skilltestSongs from here, it only should be set when parsing the whole song list
			}
		}
	}

	/// <summary>
	/// Replaces both lists with new instances instead of clearing them, so lists fetched earlier
	/// through SyllabusSongs or SkilltestSongs keep the old contents. Listeners are then told with
	/// true.
	/// </summary>
	public void ParseAndUpdateSyllabusSongs(List<object> songsList) {
		var tempSillabusSongRegistry = new List<SongData>();
		var tempSkilltestSongRegistry = new List<SongData>();
		ParseSongs(songsList, tempSillabusSongRegistry, tempSkilltestSongRegistry);
		sillabusSongs = tempSillabusSongRegistry;
		skilltestSongs = tempSkilltestSongRegistry;

		if (OnSongListUpdate != null) {
			OnSongListUpdate(true);
		}
	}

	/// <summary>
	/// Entries that are not dictionaries are logged and skipped. Entries whose parsing throws, for
	/// example through a missing required key or a wrong value type, are silently skipped. Songs of
	/// type PrivarenSkilltestSong go to skilltests, or are dropped when it is null; all other songs
	/// go to songs.
	/// </summary>
	private static void ParseSongs(List<object> songsList, List<SongData> songs, List<SongData> skilltests = null) {
		foreach (var song in songsList) {
			try {
				var songDict = song as Dictionary<string, object>;
				if (songDict == null) {
					Debug.LogError("Invalid song: " + song.ToString());
					continue;
				}

				var songData = ParseSongDataFromDictionary(songDict);

				if (songData.Type != SongData.SongType.PrivarenSkilltestSong) {
					songs.Add(songData);
				}	else if (skilltests != null) {
					skilltests.Add(songData);
				}
			}
			catch (System.Exception) {
				// Songs that can't be parsed are skipped
			}
		}
	}

	public static SongData ParseSongDataFromDictionary(Dictionary<string, object> songDict) {
		// _id, audio, gp_track, level and type are required, and a missing key throws
		// KeyNotFoundException. The other fields go through TryGetDictionaryString and may end up
		// null.
		string songId = (string)songDict["_id"];
		bool containsAudio = (bool)songDict["audio"];

		SongData songData = new SongData(songId, containsAudio);
		songData.Title = TryGetDictionaryString(songDict, "title");
		songData.Artist = TryGetDictionaryString(songDict, "artist");
		songData.Category = TryGetDictionaryString(songDict, "category");
		songData.ExerciseTrackId = System.Convert.ToInt32(songDict["gp_track"]);
		songData.Level = System.Convert.ToInt32(songDict["level"]);
		songData.Type = (SongData.SongType)System.Convert.ToInt32(songDict["type"]);
		songData.IsUserSong = songDict.ContainsKey("user_song");
		songData.Type = songDict.ContainsKey("skill_test") ? SongData.SongType.GuitarTunaSkilltestSong : SongData.SongType.PrivarenSong;

		string version = TryGetDictionaryString(songDict, "version");
		string versionKeyValue = null;
		if (version != null) {
			versionKeyValue = "?version=" + version;
		}

		// A missing path concatenates as an empty string. For example, audioPath "a/b" with
		// version "3" gives the base URL plus "a/b.mp3?version=3".
		songData.AudioURL = PrivarenTestSongsURL + TryGetDictionaryString(songDict, "audioPath") + audioFileExt;
		songData.GuitarProURL = PrivarenTestSongsURL + TryGetDictionaryString(songDict, "gpPath");

		// Versioned keys to invalidate cache if file with same url but different content
		if (versionKeyValue != null) {
			songData.AudioURL = songData.AudioURL + versionKeyValue;
			songData.GuitarProURL = songData.GuitarProURL + versionKeyValue;
		}

		if (songDict.ContainsKey("owner")) {
			songData.OwnerUserId = TryGetDictionaryString(songDict, "owner");
		}
		return songData;
	}
	// NOTE: returns null if the fieldname was not present
	public static string TryGetDictionaryString(Dictionary<string, object> songDict, string fieldKey) {
		string str = null;
		if (songDict.ContainsKey(fieldKey)) {
			str = (string)songDict[fieldKey];
		} else {
			Debug.LogWarning("Could not get song dictionary item with key " + fieldKey);
		}
		return str;
	}

	public List<SongData> SyllabusSongs { get { return sillabusSongs; } }
	public List<SongData> SkilltestSongs { get { return skilltestSongs; } }

	/// <summary>
	/// With the default null, every song whose id is non-null is cleaned. The final yield lets a
	/// caller running this through StartCoroutine wait until unused assets have been unloaded.
	/// </summary>
	public IEnumerator CleanUpAllSongDataFromMemory(string songIdToKeep = null) {
		{ // syllabusSongs
			int numSongs = sillabusSongs.Count;
			for (int i = 0; i < numSongs; i++) {
				if (sillabusSongs[i].SongId != songIdToKeep)
					sillabusSongs[i].CleanUpDownloadedData();
			}
		}
		{ // skilltestSongs
			int numSongs = skilltestSongs.Count;
			for (int i = 0; i < numSongs; i++) {
				if (skilltestSongs[i].SongId != songIdToKeep)
					skilltestSongs[i].CleanUpDownloadedData();
			}
		}

		yield return Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// A linear search over syllabus songs only. It returns the first match, or null when none
	/// matches.
	/// </summary>
	public SongData GetSong(string id) {
		foreach (SongData song in sillabusSongs) {
			if (song.SongId == id) {
				return song;
			}
		}

		return null;
	}

	public void DoNotDownloadAudioForSongs() {
		int numSongs = sillabusSongs.Count;
		for (int i = 0; i < numSongs; i++) {
			sillabusSongs[i].ContainsAudio = false;
		}
	}
}
