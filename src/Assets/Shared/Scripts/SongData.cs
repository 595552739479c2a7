/*
 * Holds a song's metadata and downloads its audio clip and Guitar Pro tab through coroutines on
 * the shared CoroutineRunner singleton. DownloadResources starts both downloads, but fetches audio
 * only when ContainsAudio is set. Each download sets a busy flag, fetches with WWW, stores the
 * result or null, and then clears the flag, so IsLoading reports work in flight. After the tab
 * arrives, TimeSections are built from it, and a skill test's sections are collapsed into one.
 * AllDataLoaded tells callers when the needed pieces are present, and CleanUpDownloadedData
 * releases them.
 */
using System.Collections;
using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

public class SongData {
	public enum SongType {
		PrivarenSong,
		PrivarenSkilltestSong,
		GuitarTunaSkilltestSong,
	}

	public SongData(string songId, bool containsAudio) {
		SongId = songId;
		ContainsAudio = containsAudio;
		ExerciseTrackId = 0;
		Type = SongType.PrivarenSong;

		DownloadingAudioClip = false;
		AudioClipDownloadProgress = -1;

		DownloadingGuitarProFile = false;
		GuitarProFileDownloadProgress = -1;
	}

	public string	SongId { get; set; }
	public string	Title { get; set; }
	public string	Artist { get; set; }
	public string	Category { get; set; }
	public int		Level { get; set; }
	public string	OwnerUserId { get; set; }
	public SongType	Type { get; set; }
	public bool		ContainsAudio { get; set; }
	public string	AudioURL { get; set; }
	public string	GuitarProURL { get; set; }
	/// <summary>
	/// Only PrivarenSkilltestSong counts here; GuitarTunaSkilltestSong gives false.
	/// </summary>
	public bool IsSkillTest { get { return Type == SongType.PrivarenSkilltestSong; } }

	public AudioClip		SongAudioClip { get; set; }
	public GpFile			GuitarProFile { get; set; }
	public int				ExerciseTrackId { get; set; }
	public bool				DownloadingAudioClip { get; private set; }
	public float			AudioClipDownloadProgress { get; private set; }
	public bool				DownloadingGuitarProFile { get; private set; }
	public float			GuitarProFileDownloadProgress { get; private set; }
	public bool				EditorSong { get; set; }
	public bool				IsUserSong { get; set; }
	public bool				IsLoading() { return DownloadingAudioClip || DownloadingGuitarProFile; }
	/// <summary>
	/// Stays null until the tab download finishes, and is null if the file failed to import.
	/// </summary>
	public List<GuitarProTimeSection> TimeSections { get; private set; }

	public bool AllDataLoaded {
		get {
			// Song can load without an audio file, since we'll have a virtual audio clock
			bool songAudioLoaded = SongAudioClip != null;
			if (!ContainsAudio) {
				songAudioLoaded = true;
			}

			bool guitarProAudioLoaded = GuitarProFile != null;
			return songAudioLoaded && guitarProAudioLoaded;
		}
	}

	public void DownloadResources() {
		if (ContainsAudio) {
			DownloadAudioClip();
		}
		DownloadGuitarProFile();
	}

	public void DownloadAudioClip() {
		// Returns early while a download is running, so repeated calls never start a second
		// coroutine for the same clip.
		if (DownloadingAudioClip)
			return;

		DownloadingAudioClip = true;
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadAudioClipCoroutine());
	}

	public IEnumerator DownloadAudioClipCoroutine() {
		yield return null;

		using (WWW www = new WWW(AudioURL)) {
			while (!www.isDone) {
				// Polled once per frame, so observers see progress rise while the request runs.
				AudioClipDownloadProgress = www.progress;
				yield return null;
			}

			if (www != null && www.isDone && string.IsNullOrEmpty(www.error)) {
				yield return null;
				SongAudioClip = www.GetAudioClip(false, false, DSPSettingsHandler.RequiredAudioType);
				// A clip with zero samples is treated as a failed download, which keeps
				// AllDataLoaded false.
				if (SongAudioClip == null || SongAudioClip.samples == 0) {
					SongAudioClip = null;
				}
			} else {
				SongAudioClip = null;
			}

			if (www != null) {
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.Log(www.error);
				}
			}
		}

		// Cleared after both success and failure, so IsLoading drops back to false either way.
		DownloadingAudioClip = false;
	}

	public void DownloadGuitarProFile() {
		if (DownloadingGuitarProFile)
			return;

		DownloadingGuitarProFile = true;
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadGuitarProFileCoroutine());
	}

	public IEnumerator DownloadGuitarProFileCoroutine() {
		using (WWW www = new WWW(GuitarProURL)) {
			// Yielding the WWW suspends the coroutine until the request completes.
			yield return www;

			if (www != null && www.isDone && string.IsNullOrEmpty(www.error)) {
				yield return null;
				GuitarProFile = ImportGuitarProData(www.bytes);
			}	else {
				GuitarProFile = null;
			}

			if (www != null) {
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.Log(www.error);
				}
			}
		}

		if (GuitarProFile == null) {
			TimeSections = null;
		} else {
			TimeSections = GuitarProTimeSection.GetSections(GuitarProFile);
			if (IsSkillTest) {
				// For example, sections covering measures 0–3 and 4–9 become one "Skill test"
				// section spanning measures 0 to 9.
				GuitarProTimeSection skillTestSection = new GuitarProTimeSection("Skill test", TimeSections[0].FirstMeasureIndex, TimeSections[TimeSections.Count - 1].LastMeasureIndex, -1, -1);
				TimeSections.Clear();
				TimeSections.Add(skillTestSection);
			}
		}

		DownloadingGuitarProFile = false;
	}

	/// <summary>
	/// Returns null instead of throwing when the bytes can't be parsed, so a corrupt file is
	/// handled like a failed download.
	/// </summary>
	public static GpFile ImportGuitarProData(byte[] bytes) {
		GpFile file = null;
		using (var stream = new System.IO.MemoryStream(bytes)) {
			try {
				file = GpFactory.CreateFile(stream);
			} catch (System.Exception e) {
				//Not a bad error
				Debug.LogWarning("Catched exception when importing guitar pro file, cancelling import. " + ((e != null) ? "Error: " + e.ToString() : string.Empty));
				file = null;
			}
		}
		return file;
	}
	/// <summary>
	/// Linear search by SectionId that returns null when the sections aren't loaded or no id
	/// matches.
	/// </summary>
	public GuitarProTimeSection GetTimeSectionById(string sectionId) {
		if (TimeSections == null)
			return null;

		for (int i = 0; i < TimeSections.Count; ++i) {
			if (TimeSections[i].SectionId == sectionId) {
				return TimeSections[i];
			}
		}
		return null;
	}

	public void CleanUpDownloadedData() {
		if (SongAudioClip != null) {
			// The clip is destroyed so its audio data is released and not merely dereferenced;
			// TimeSections are left as they are.
			GameObject.Destroy(SongAudioClip);
			SongAudioClip = null;
		}

		GuitarProFile = null;
	}

	public void UpdateTimeSections() {
		// Rebuilds the sections from the current GuitarProFile without the skill-test collapse
		// that the download applies.
		TimeSections = GuitarProTimeSection.GetSections(GuitarProFile);
	}
}
