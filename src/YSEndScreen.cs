/*
 * Drives the end-of-song screen in two modes, chosen by GUIChooser.indexOfSong: index 3 uses the
 * skill-test panel and every other index uses the songs panel. When the screen goes from hidden to
 * shown, results are read from ScoringHandler, logged, saved as a best score in PlayerPrefs, sent
 * as analytics and written into labels, bars and stars. That same pass picks voiceToPlay, which
 * ShowEndScreen then hands to a delayed voice coroutine. Init must run before the Restart and Back
 * buttons, since both use mainScreen.
 */
using System.Collections;
using UnityEngine;

public class YSEndScreen : MonoBehaviour
{
	private YSMainScreen mainScreen;

	public GameObject songsGO;

	public GameObject skillTestGO;

	public AccuracyTextAnimator percent;

	public UISprite[] timingSongs;

	public UISprite[] timingSkillText;

	public UILabel bottomTextSongs;

	public UILabel bottomTextSkillText;

	public UILabel topTextSkillText;

	public GameObject[] starsSongs;

	public UILabel greenButtonText;

	private int voiceToPlay;

	public void Init(YSMainScreen main)
	{
		mainScreen = main;
	}

	/// <summary>
	/// Hearts are refilled to the maximum before the gameplay restarts, then the screen hides
	/// itself.
	/// </summary>
	public void RestartPressed()
	{
		mainScreen.SetHearts(ScoreCalculator.MaxLives);
		SingletonBehaviour<MainGameplayController>.Instance.Restart();
		ShowEndScreen(false);
	}

	public void BackPressed()
	{
		SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay();
		SingletonBehaviour<GUIChooser>.Instance.CloseGamePlay(GUIChooser.ToolType.Songs);
		mainScreen.gameObject.SetActive(false);
		ShowEndScreen(false);
	}

	/// <summary>
	/// The analytics event name depends on the mode, then the click is forwarded to ABTests with a
	/// fixed link.
	/// </summary>
	public void YSPressed()
	{
		if (GUIChooser.indexOfSong != 3)
		{
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongEndScreenButtonClicked");
		}
		else
		{
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SkillTestEndScreenButtonClicked");
		}
		ABTests.GetInstance().SendClick(ABText.SES, "https://itunes.apple.com/gb/app/id959883039", true);
	}

	public void ShowEndScreen(bool show)
	{
		// Returns when the requested state already matches, so YSMainScreen.Update can call this
		// every frame and only the first call has an effect.
		if ((!base.gameObject.activeInHierarchy && !show) || (base.gameObject.activeInHierarchy && show))
		{
			return;
		}
		// Statistics are only computed on the hidden-to-shown transition, and that step sets the
		// voiceToPlay used below.
		if (!base.gameObject.activeInHierarchy && show)
		{
			PrintOutJustPlayedStatistics();
		}
		if (GUIChooser.indexOfSong != 3)
		{
			songsGO.SetActive(true);
			skillTestGO.SetActive(false);
		}
		else
		{
			songsGO.SetActive(false);
			skillTestGO.SetActive(true);
		}
		base.gameObject.SetActive(show);
		if (show)
		{
			PlayVoice(voiceToPlay);
		}
	}

	/// <summary>
	/// Reads the finished song's results and fills whichever panel fits the mode. The timing array
	/// is indexed 0 to 4 as early, a bit early, perfect, a bit late and late, as the log text names
	/// them.
	/// </summary>
	private void PrintOutJustPlayedStatistics()
	{
		ScoringHandler scoring = SingletonBehaviour<ScoringHandler>.Instance;
		bool finishedSuccessfully = scoring.WasSongFinishedSuccessfully();
		int totalEvents = scoring.HowManyEventsInTotalInSong();
		int correctEvents = scoring.HowManyCorrectlyPlayedEventsOnFinishedSong();
		float accuracyPercentOnFinishedSong = scoring.GetAccuracyPercentOnFinishedSong();
		int starCountOnFinishedSong = scoring.GetStarCountOnFinishedSong();
		float[] timingAccuraciesOnFinishedSong = scoring.GetTimingAccuraciesOnFinishedSong();
		string timingText = ", Timing accuracies: early = " + timingAccuraciesOnFinishedSong[0] + ", a bit early = " + timingAccuraciesOnFinishedSong[1] + ", perfect = " + timingAccuraciesOnFinishedSong[2] + ", a bit late = " + timingAccuraciesOnFinishedSong[3] + ", late = " + timingAccuraciesOnFinishedSong[4];
		Debug.Log("Song finished success = " + finishedSuccessfully + ", correct events " + correctEvents + " of " + totalEvents + ", accuracy " + accuracyPercentOnFinishedSong + ", star count = " + starCountOnFinishedSong + timingText);
		if (GUIChooser.indexOfSong != 3)
		{
			// The best star count is kept per song id with a default of 0 and is overwritten only
			// when beaten.
			if (PlayerPrefs.GetInt("song_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].SongId, 0) < starCountOnFinishedSong)
			{
				PlayerPrefs.SetInt("song_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].SongId, starCountOnFinishedSong);
				PlayerPrefs.Save();
			}
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongEndScreenIsOpen");
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongEndScreen", "Song", (GUIChooser.indexOfSong + 1).ToString());
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongEndScreen", "Stars", starCountOnFinishedSong.ToString());
			// Accuracy is a fraction; it is scaled to a whole percent by truncation, for example
			// 0.876 becomes 87.
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongEndScreen", "Accuracy", ((int)(accuracyPercentOnFinishedSong * 100f)).ToString());
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SongEndScreen", "Timing", string.Empty + timingAccuraciesOnFinishedSong[0] + "/" + timingAccuraciesOnFinishedSong[1] + "/" + timingAccuraciesOnFinishedSong[2] + "/" + timingAccuraciesOnFinishedSong[3] + "/" + timingAccuraciesOnFinishedSong[4]);
			// Counts 3 and 4 both light all three stars; any other count leaves the star objects
			// as they were.
			switch (starCountOnFinishedSong)
			{
			case 0:
				starsSongs[0].SetActive(false);
				starsSongs[1].SetActive(false);
				starsSongs[2].SetActive(false);
				break;
			case 1:
				starsSongs[0].SetActive(true);
				starsSongs[1].SetActive(false);
				starsSongs[2].SetActive(false);
				break;
			case 2:
				starsSongs[0].SetActive(true);
				starsSongs[1].SetActive(true);
				starsSongs[2].SetActive(false);
				break;
			case 3:
			case 4:
				starsSongs[0].SetActive(true);
				starsSongs[1].SetActive(true);
				starsSongs[2].SetActive(true);
				break;
			}
			percent.SetPercentage((int)(accuracyPercentOnFinishedSong * 100f));
			// Each bar's height is its timing fraction times 150, truncated, for example 0.4 gives
			// 60.
			timingSongs[0].height = (int)(timingAccuraciesOnFinishedSong[0] * 150f);
			timingSongs[1].height = (int)(timingAccuraciesOnFinishedSong[1] * 150f);
			timingSongs[2].height = (int)(timingAccuraciesOnFinishedSong[2] * 150f);
			timingSongs[3].height = (int)(timingAccuraciesOnFinishedSong[3] * 150f);
			timingSongs[4].height = (int)(timingAccuraciesOnFinishedSong[4] * 150f);
			// The order of the checks decides the text. Low accuracy wins over stars: 0.45
			// accuracy with 2 stars shows the "almost" text. A perfect-timing share under 0.4 wins
			// over 3 stars. Accuracy of 0.5 or more with 0 stars and good timing falls through to
			// the default.
			if (accuracyPercentOnFinishedSong > 0.3f && accuracyPercentOnFinishedSong < 0.5f)
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottomAlmost1Star");
				voiceToPlay = 11;
			}
			else if (accuracyPercentOnFinishedSong <= 0.3f)
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottomVeryBad");
				voiceToPlay = 10;
			}
			else if (starCountOnFinishedSong == 1)
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottom1Stars");
				voiceToPlay = 9;
			}
			else if (starCountOnFinishedSong == 2)
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottom2Stars");
				voiceToPlay = 8;
			}
			else if (timingAccuraciesOnFinishedSong[2] < 0.4f)
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottomBadTiming");
				voiceToPlay = 6;
			}
			else if (starCountOnFinishedSong == 3)
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottom3Stars");
				voiceToPlay = 7;
			}
			else
			{
				bottomTextSongs.text = Localization.Get("sesSongsBottomDefault");
				voiceToPlay = 10;
			}
			greenButtonText.text = Localization.Get("sesSongsButton");
		}
		else
		{
			// -1 means the player never failed, so every time section counts as passed: with 12
			// sections and no failure the top text reads 12/12.
			int passedParts = scoring.GetPartIndexWhereThePlayerFailedOnFinishedSong();
			if (passedParts == -1)
			{
				passedParts = SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.TimeSections.Count;
			}
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SkillTestEndScreenIsOpen");
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SkillTestEndScreen", "Level", passedParts.ToString());
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("SkillTestEndScreen", "Timing", string.Empty + timingAccuraciesOnFinishedSong[0] + "/" + timingAccuraciesOnFinishedSong[1] + "/" + timingAccuraciesOnFinishedSong[2] + "/" + timingAccuraciesOnFinishedSong[3] + "/" + timingAccuraciesOnFinishedSong[4]);
			// The default of -2 means any first result, even 0 parts, is stored; after that only a
			// higher count replaces it.
			if (PlayerPrefs.GetInt("skill_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].SongId, -2) < passedParts)
			{
				PlayerPrefs.SetInt("skill_" + SingletonBehaviour<SongDataManager>.Instance.SyllabusSongs[GUIChooser.indexOfSong].SongId, passedParts);
				PlayerPrefs.Save();
			}
			topTextSkillText.text = string.Empty + Localization.Get("sesSkillTestTop") + " " + passedParts + "/" + SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData.TimeSections.Count + "!";
			timingSkillText[0].height = (int)(timingAccuraciesOnFinishedSong[0] * 150f);
			timingSkillText[1].height = (int)(timingAccuraciesOnFinishedSong[1] * 150f);
			timingSkillText[2].height = (int)(timingAccuraciesOnFinishedSong[2] * 150f);
			timingSkillText[3].height = (int)(timingAccuraciesOnFinishedSong[3] * 150f);
			timingSkillText[4].height = (int)(timingAccuraciesOnFinishedSong[4] * 150f);
			// This checks the failure index again instead of passedParts, so a full clear gets the
			// perfect text even with fewer than 10 sections.
			if (scoring.GetPartIndexWhereThePlayerFailedOnFinishedSong() == -1)
			{
				bottomTextSkillText.text = Localization.Get("sesSkillTextBottomPerfect");
				voiceToPlay = 14;
			}
			else if (passedParts >= 10)
			{
				bottomTextSkillText.text = Localization.Get("sesSkillTextBottomVeryGood");
				voiceToPlay = 14;
			}
			else if (passedParts >= 5)
			{
				bottomTextSkillText.text = Localization.Get("sesSkillTextBottomGood");
				voiceToPlay = 13;
			}
			else
			{
				bottomTextSkillText.text = Localization.Get("sesSkillTextBottomNotGood");
				voiceToPlay = 12;
			}
			greenButtonText.text = Localization.Get("sesSkillTextButton");
		}
	}

	private void PlayVoice(int index)
	{
		// Voices play only when the language is English; VoicePlayer.isVoice is cleared before the
		// coroutine starts.
		if (Localization.language != "English")
		{
			return;
		}
		if (VoicePlayer.isVoice)
		{
			VoicePlayer.isVoice = false;
		}
		StartCoroutine(PlayVoiceCoroutine(index));
	}

	/// <summary>
	/// After a two-second delay, VoicePlayer's static index and wait are set before the VoiceStuff
	/// scene starts loading additively.
	/// </summary>
	private IEnumerator PlayVoiceCoroutine(int index)
	{
		yield return new WaitForSeconds(2f);

		VoicePlayer.index = index;

		VoicePlayer.wait = 0f;
		
		StartCoroutine(AdditiveSceneLoadHelper.LoadLevelAdditiveAsync("VoiceStuff", 1f));
	}
}
