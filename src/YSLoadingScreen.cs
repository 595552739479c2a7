/*
 * Shows the title of the song at GUIChooser.indexOfSong and, while that song's audio clip
 * downloads, a localized download percentage.
 */
using UnityEngine;

public class YSLoadingScreen : MonoBehaviour
{
	public UILabel text;

	public UILabel title;

	private string defaultString;

	private void Awake()
	{
		defaultString = Localization.Get("Downloading");
		text.text = defaultString;
		title.text = SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].Title;
	}

	private void OnEnable()
	{
		title.text = SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].Title;
	}

	private void Update()
	{
		if (SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].DownloadingAudioClip)
		{
			// At a progress of exactly 1 the label returns to the plain localized word; when no
			// download is running it keeps its last text.
			if (SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].AudioClipDownloadProgress != 1f)
			{
				// Progress is a fraction, so 0.42 becomes 42 and shows as "42%".
				text.text = Localization.Get("Downloading") + " " + (SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].AudioClipDownloadProgress * 100f).ToString("0.") + "%";
			}
			else
			{
				text.text = defaultString;
			}
		}
	}
}
