/*
 * Drives a screen listing the first three syllabus songs and a skill test. Start may replace the
 * "more songs" label with A/B text, asks SongDataManager to refresh from the server and polls
 * every 0.25 s until the refresh ends. It then fills in titles, levels and stars from PlayerPrefs.
 * The song buttons check the list size and the dim overlay. On the very first press they play a
 * tutorial video in a child web view, and gameplay opens with the chosen index when the video
 * closes or the background is tapped. Later presses open gameplay directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MainSkillTest : MonoBehaviour {
	public UILabel[] songsTitle;
	public UILabel[] songsLevel;
	public UILabel[] songsLevelText;
	public UISprite[] songsLevelIcon;
	/// <summary>
	/// Index 3 is the skill test's loading icon, so four entries are needed.
	/// </summary>
	public GameObject[] songsLoadingIcon;
	/// <summary>
	/// Three stars per song at i*3 to i*3+2, so nine entries are needed.
	/// </summary>
	public GameObject[] songsStars;
	public UILabel[] skillTestText;
	public UISprite skillTestLevelIcon;
	public UILabel skillTestLevelText;
	public UILabel moreSongs;
	public GameObject dim;

	private SongDataManager songDataManager;
	/// <summary>
	/// True once the tutorial video has been shown. While false, the next song press plays the
	/// video before gameplay.
	/// </summary>
	private bool showVideo;
	/// <summary>
	/// Index passed to OpenGamePlay: 0 to 2 are the songs and 3 is the skill test.
	/// </summary>
	private int currentVideo = 0;
	private GameObject uniWebViewMoviePlayerUI;

	// Use this for initialization
	void Start (){
		if (ABTests.listABText [ABText.SONGS_TEXT] != String.Empty) {
			// UILocalize is disabled so it cannot overwrite the A/B text.
			UILocalize localize = moreSongs.GetComponent<UILocalize> ();
			localize.enabled = false;
			moreSongs.text = ABTests.listABText [ABText.SONGS_TEXT];
		}
		dim.SetActive (false);
		songDataManager = SingletonBehaviour<SongDataManager>.Instance;


		RefreshSongs ();
		StartCoroutine (CheckInternet ());

		showVideo = PlayerPrefs.GetInt ("ShowTutorialVideo", 0) == 1;
	}

	/// <summary>
	/// Clears the overlay and the web view so that, on re-enable, the dim does not block every
	/// button.
	/// </summary>
	void OnDisable(){
		if (dim != null) {
			dim.SetActive (false);
		}
		if (uniWebViewMoviePlayerUI != null) {
			Destroy (uniWebViewMoviePlayerUI);
		}
	}

	/// <summary>
	/// On the first enable, before Start, songDataManager is still null and this returns. Later
	/// enables re-read the star counts.
	/// </summary>
	void OnEnable(){
		if (songDataManager == null) {
			return;
		}
		if (songDataManager.SyllabusSongs == null) {
			return;
		}
		if (songDataManager.SyllabusSongs.Count < 4) {
			return;
		}
		if (songDataManager.SyllabusSongs [0] == null) {
			return;
		}

		CheckStars ();
	}

	IEnumerator CheckInternet(){
		// After 8 s, a warning is shown only if the screen is still active and InternetChecker
		// reports no connection.
		yield return new WaitForSeconds(8f);
		if(gameObject.activeSelf && !InternetChecker.isConnection){
			WarningPopUp.ShowWarningWindow(true, "offlineTitle", "offlineTextiOS");
		}
	}
	
	public void FirstSongPressed(){
		if (songDataManager.SyllabusSongs.Count < 1) {
			return;
		}
		if (songDataManager.SyllabusSongs [0] == null) {
			return;
		}
		// The dim is active while the video plays, which blocks further presses.
		if (dim.activeSelf) {
			return;
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("SongClicked", "Song", "1");
		currentVideo = 0;
		if (!showVideo) {
			ShowVideo ();
		} else {
			SingletonBehaviour<GUIChooser>.Instance.OpenGamePlay(currentVideo);
		}
	}
	
	public void SecondSongPressed(){
		if (songDataManager.SyllabusSongs.Count < 2) {
			return;
		}
		if (songDataManager.SyllabusSongs [1] == null) {
			return;
		}
		if (dim.activeSelf) {
			return;
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("SongClicked", "Song", "2");
		currentVideo = 1;
		if (!showVideo) {
			ShowVideo ();
		} else {
			SingletonBehaviour<GUIChooser>.Instance.OpenGamePlay(currentVideo);
		}
	}
	
	public void ThirdSongPressed(){
		if (songDataManager.SyllabusSongs.Count < 3) {
			return;
		}
		if (songDataManager.SyllabusSongs [2] == null) {
			return;
		}
		if (dim.activeSelf) {
			return;
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("SongClicked", "Song", "3");
		currentVideo = 2;
		if (!showVideo) {
			ShowVideo ();
		} else {
			SingletonBehaviour<GUIChooser>.Instance.OpenGamePlay(currentVideo);
		}
	}
	
	public void SkillTestPressed(){
		if (songDataManager.SyllabusSongs.Count < 4) {
			return;
		}
		if (songDataManager.SyllabusSongs [3] == null) {
			return;
		}
		if (dim.activeSelf) {
			return;
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("SongClicked", "Song", "SkillTest");
		currentVideo = 3;
		if (!showVideo) {
			ShowVideo ();
		} else {
			SingletonBehaviour<GUIChooser>.Instance.OpenGamePlay(currentVideo);
		}
	}
	public void YSPressed(){
		if (dim.activeSelf) {
			return;
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("SongsButtonClicked");
		// Needs an ABTests in the scene, because GetInstance otherwise returns null and this call
		// throws.
		ABTests.GetInstance ().SendClick (ABText.OPEN_TAB,"https://itunes.apple.com/gb/app/idYOUR_APP_ID", true);
	}

	/// <summary>
	/// Tapping the background abandons the video and goes straight to gameplay.
	/// </summary>
	public void BackgroundPressed(){
		dim.SetActive (false);
		if (uniWebViewMoviePlayerUI != null) {
			Destroy (uniWebViewMoviePlayerUI);
		}
		SingletonBehaviour<GUIChooser>.Instance.OpenGamePlay(currentVideo);
	}

	private void RefreshSongs(){
		// When offline, CheckSongs never starts, so the loading icons stay visible.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			WarningPopUp.ShowWarningWindow (true, "offlineTitle", "offlineTextiOS");
			return;
		}
		if (songDataManager == null) {
			return;
		}
		// Avoids starting a second refresh while one is already running.
		if (!songDataManager.RefreshingSongsFromServer) {
			songDataManager.RefreshSongListFromServer ();
		}
		StartCoroutine (CheckSongs ());
	}
	
	/// <summary>
	/// Polls by starting a fresh copy of itself every 0.25 s until the refresh flag clears.
	/// </summary>
	IEnumerator CheckSongs(){
		yield return new WaitForSeconds(0.25f);
		if (songDataManager.RefreshingSongsFromServer) {
			StartCoroutine(CheckSongs());
		} else {
			SetSongs();
		}
	}
	
	private void SetSongs() {
		// With fewer than four songs, nothing is filled and the loading icons remain.
		if ( songDataManager == null || songDataManager.SyllabusSongs.Count < 4 ) {
			return;
		}
		
		List<SongData> syllabusList = songDataManager.SyllabusSongs;
		for (int i = 0; i < 3; ++i) {
			songsLoadingIcon[i].SetActive(false);
			songsTitle[i].text = syllabusList[i].Title;
			songsLevel[i].text = syllabusList[i].Level.ToString();
			// Levels map onto a 15-step scale: level 6 fills 0.4 and falls under "Intermediate" (5
			// or below is Beginner, 10 or below Intermediate).
			songsLevelIcon[i].fillAmount = (syllabusList[i].Level / 15.0f);
			if (syllabusList[i].Level <= 5) {
				songsLevelText[i].text = Localization.Get("Beginner");
			} else if (syllabusList[i].Level <= 10) {
				songsLevelText[i].text = Localization.Get("Intermediate");
			} else {
				songsLevelText[i].text = Localization.Get("Advanced");
			}
		}
		songsLoadingIcon[3].SetActive(false);

		CheckStars ();
	}
	
	private void CheckStars(){
		List<SongData> syllabusList = songDataManager.SyllabusSongs;
		for (int i = 0; i < 3; ++i) {
			// Stored counts of 3 and 4 both show three stars. Any other value, such as a negative
			// number, leaves the stars as they were.
			int stars = PlayerPrefs.GetInt("song_"+syllabusList[i].SongId, 0);
			switch (stars) {
			case 0:
				songsStars[i*3].SetActive(false);
				songsStars[i*3+1].SetActive(false);
				songsStars[i*3+2].SetActive(false);
				break;
			case 1:
				songsStars[i*3].SetActive(true);
				songsStars[i*3+1].SetActive(false);
				songsStars[i*3+2].SetActive(false);
				break;
			case 2:
				songsStars[i*3].SetActive(true);
				songsStars[i*3+1].SetActive(true);
				songsStars[i*3+2].SetActive(false);
				break;
			case 3:
			case 4:
				songsStars[i*3].SetActive(true);
				songsStars[i*3+1].SetActive(true);
				songsStars[i*3+2].SetActive(true);
				break;
			default:
				break;
			}
		}
		
		// The default of -2 means no skill-test result is stored, and "?" is shown. Otherwise the
		// score fills the icon out of 15, so a score of 9 fills 0.6.
		int skillTestStars = PlayerPrefs.GetInt("skill_"+syllabusList[3].SongId, -2);
		if (skillTestStars == -2) {
			skillTestLevelIcon.fillAmount = 0.0f;
			skillTestLevelText.text = "?";
		} else {
			skillTestLevelIcon.fillAmount = skillTestStars / 15.0f;
			skillTestLevelText.text = skillTestStars.ToString();
		}
	}

	private void ShowVideo(){
		// The flag is saved before playback, so the video shows only once, even if the app quits
		// during it.
		showVideo = true;
		PlayerPrefs.SetInt ("ShowTutorialVideo", 1);
		PlayerPrefs.Save ();
		dim.SetActive (true);
		uniWebViewMoviePlayerUI = new GameObject ("UniWebViewMoviePlayerUI");
		uniWebViewMoviePlayerUI.transform.parent = transform;
		uniWebViewMoviePlayerUI.transform.localPosition = Vector3.zero;
		uniWebViewMoviePlayerUI.transform.localScale = Vector3.one;
		UniWebViewMoviePlayerUI webView = uniWebViewMoviePlayerUI.AddComponent<UniWebViewMoviePlayerUI> ();
		string url = "https://www.youtube.com/embed/9reC_7RZDlw?rel=0&autoplay=1&playsinline=0";
		webView.PlayVideoFromUrl (url);
		// The handler hides the dim, removes the player and opens gameplay for currentVideo.
		webView.OnVideoClosed += HandleOnVideoClosed;
	}

	void HandleOnVideoClosed (object sender, EventArgs e)
	{
		dim.SetActive (false);
		Destroy (uniWebViewMoviePlayerUI);
		SingletonBehaviour<GUIChooser>.Instance.OpenGamePlay(currentVideo);
	}
}
