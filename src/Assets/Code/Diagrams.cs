/*
 * Runs a chord-recognition game in six modes, chosen by Games.gameType: it loads a chord pack,
 * shows one of six diagram views, picks the target chord each round, scores answers and fills the
 * answer buttons. StartGame or StartGameCustom sets chordsSystem and then calls StartGameMainPart,
 * which resets the round state and turns on the view for the mode. After that, CorrectAnswer and
 * WrongAnswer drive the loop through NewChord or NewLevel into ChangeChord. In modes 1–3 only the
 * first level+1 chords of the pack are in play, and in modes 1–5 three correct answers in a row
 * add time and raise level. Modes 4–6 use the microphone processor, which InitMic binds to the
 * active view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Diagrams : MonoBehaviour {

	public Games games;
	public UILabel scoreLabel;
	public GameObject diagram;
	public GuitarSignalProcessor guitarSignalProcessor;

	/// <summary>
	/// One chord entry. It is a mutable struct, so callers can mark it unset by setting name to
	/// null instead of using a null reference.
	/// </summary>
	public struct Chords {
		public int root;
		public ChordLibrary.ChordType quality;
		public string name;
		public int[] strings;
		public int fret;
		public int barre;
		public ChordLibrary.ChordType type;

		/// <summary>
		/// Always allocates a new six-entry strings array, so two separately constructed chords
		/// never share one. Any string value left out defaults to -1, and type defaults to None.
		/// </summary>
		public Chords(int root, ChordLibrary.ChordType quality,
					  string name = "",
					  int s1 = -1,
					  int s2 = -1,
					  int s3 = -1,
					  int s4 = -1,
					  int s5 = -1,
					  int s6 = -1,
					  int fret = 0,
					  int barre = 0,
					  ChordLibrary.ChordType t = ChordLibrary.ChordType.None) {
			this.root = root;
			this.quality = quality;
			this.name = name;
			this.strings = new int[6];
			this.strings[0] = s1;
			this.strings[1] = s2;
			this.strings[2] = s3;
			this.strings[3] = s4;
			this.strings[4] = s5;
			this.strings[5] = s6;
			this.fret = fret;
			this.barre = barre;
			this.type = t;
		}
	}

	/// <summary>
	/// The view for the current mode, set in StartGameMainPart. Reset, Present and Shake all go
	/// through this field.
	/// </summary>
	private Diagram currentDiagram;

	//first tap pack
	public Diagram1st diagram1stGame;

	//second chord diagram
	public Diagram2nd diagram2ndGame;

	//chord combo
	public Diagram3rd diagram3rdGame;

	//chord combo w/ preview
	public Diagram4th diagram4thGame;
	public Diagram5th diagram5thGame;
	public Diagram6th diagram6thGame;

	public GameObject[] combos;
	public Buttons buttons;

	public ThingsScaler correctCircleScaler;
	public ThingsScaler plusSecondScaler;

	GuitarSynthesizer synth;

	/// <summary>
	/// In modes 1–3 this is the index of the newest chord in play. The field starts at 1, but
	/// StartGameMainPart resets it to 0.
	/// </summary>
	private int level = 1;
	/// <summary>
	/// Lets the first PresentScreenClicked advance level and present a chord; later clicks only
	/// close the screen.
	/// </summary>
	bool firstLevel = false;

	public int chordCount = 0;

	private System.Random rand = new System.Random ();

	/// <summary>
	/// Index of the answer button that holds the right chord, drawn in ShowButtonText.
	/// </summary>
	private int correct = 0;
	/// <summary>
	/// Distractor chords already placed on buttons this round, so no wrong answer appears twice. A
	/// null name means the slot is empty.
	/// </summary>
	Chords alreadyButton1;
	Chords alreadyButton2;

	/// <summary>
	/// The last one or two target chords, which GamesFirstThree and GamesWithGuitar keep out of the
	/// next draw. A null name marks an empty slot.
	/// </summary>
	Chords prev1;
	Chords prev2;

	private int combo = 0;
	public SoundController soundController;

	public GameObject micBar;

	/// <summary>
	/// The active chord pack. tempChord is a scratch copy that each selection method trims down.
	/// </summary>
	List<Chords> chordsSystem;
	List<Chords> tempChord;

	/// <summary>
	/// The current target chord, which the diagram shows, the synth plays and the correct button is
	/// labelled with.
	/// </summary>
	Chords right;

	void Start () {
		chordsSystem = new List<Chords> ();
		tempChord = new List<Chords> ();
		synth = GameObject.FindWithTag ("Synthesizer").GetComponent<GuitarSynthesizer> ();
		// Replaces any processor assigned in the inspector with the one on the "Game/Mic" child.
		guitarSignalProcessor = transform.Find ("Game/Mic").GetComponent <GuitarSignalProcessor> ();
	}

	//custom lesson
	public void StartGameCustom (List<Chords> chords) {
		// Stores the caller's list itself rather than a copy, so later changes to that list show
		// up in play.
		chordsSystem = chords;
		StartGameMainPart ();
	}

	public void StartGame () {
		// Built-in packs load only when levelNumber is below 100; otherwise the chordsSystem
		// already set, for example by StartGameCustom, is kept.
		if (Games.levelNumber < 100) {
			if (tempChord != null) {
				tempChord.Clear ();
			}
			SetChordsSystem ();
		}

		StartGameMainPart ();
	}

	public void StartGameMainPart () {
		chordCount = 0;
		scoreLabel.text = "" + chordCount;
		combo = 0;
		level = 0;
		correct = 0;
		// Clearing the names empties the distractor and recent-chord slots, so the first round's
		// draw excludes nothing.
		alreadyButton1.name = null;
		alreadyButton2.name = null;
		prev1.name = null;
		prev2.name = null;
		firstLevel = false;

		foreach (UISprite button in buttons.buttons) {
			button.gameObject.SetActive (false);
		}

		// Each case turns on only its own view and places the correct-answer circle. Modes 1–3
		// show a label, and modes 4–5 show a sprite and the mic bar.
		switch (Games.gameType) {
			case 1:
				diagram1stGame.gameObject.SetActive (true);
				diagram2ndGame.gameObject.SetActive (false);
				diagram3rdGame.gameObject.SetActive (false);
				diagram4thGame.gameObject.SetActive (false);
				diagram5thGame.gameObject.SetActive (false);
				diagram6thGame.gameObject.SetActive (false);

				currentDiagram = diagram1stGame;
				currentDiagram.Reset ();
				buttons.Reset ();
				combos [0].transform.parent.gameObject.SetActive (true);
				micBar.SetActive (false);

				correctCircleScaler.transform.parent.localPosition = Vector3.zero;
				correctCircleScaler.transform.Find ("Label").gameObject.SetActive (true);
				correctCircleScaler.transform.Find ("Sprite").gameObject.SetActive (false);
				break;
			case 2:
				diagram1stGame.gameObject.SetActive (false);
				diagram2ndGame.gameObject.SetActive (true);
				diagram3rdGame.gameObject.SetActive (false);
				diagram4thGame.gameObject.SetActive (false);
				diagram5thGame.gameObject.SetActive (false);
				diagram6thGame.gameObject.SetActive (false);

				// Unlike the other cases, the mode 2 view is not Reset here.
				currentDiagram = diagram2ndGame;
				buttons.Reset ();
				combos [0].transform.parent.gameObject.SetActive (true);
				micBar.SetActive (false);

				correctCircleScaler.transform.parent.localPosition = Vector3.zero;
				correctCircleScaler.transform.Find ("Label").gameObject.SetActive (true);
				correctCircleScaler.transform.Find ("Sprite").gameObject.SetActive (false);
				break;
			case 3:
				diagram1stGame.gameObject.SetActive(false);
				diagram2ndGame.gameObject.SetActive(false);
				diagram3rdGame.gameObject.SetActive(true);
				diagram4thGame.gameObject.SetActive (false);
				diagram5thGame.gameObject.SetActive (false);
				diagram6thGame.gameObject.SetActive (false);

				currentDiagram = diagram3rdGame;
				currentDiagram.Reset ();
				buttons.DisableAllButtons();
				combos [0].transform.parent.gameObject.SetActive (true);
				micBar.SetActive (false);
			
				correctCircleScaler.transform.parent.localPosition = new Vector3 (0.0f, -130.0f, 0.0f);
				correctCircleScaler.transform.Find ("Label").gameObject.SetActive (true);
				correctCircleScaler.transform.Find ("Sprite").gameObject.SetActive (false);
				break;
			case 4:
				diagram1stGame.gameObject.SetActive (false);
				diagram2ndGame.gameObject.SetActive (false);
				diagram3rdGame.gameObject.SetActive (false);
				diagram4thGame.gameObject.SetActive (true);
				diagram5thGame.gameObject.SetActive (false);
				diagram6thGame.gameObject.SetActive (false);

				currentDiagram = diagram4thGame;
				currentDiagram.Reset ();
				buttons.DisableAllButtons();
				combos [0].transform.parent.gameObject.SetActive (true);
				micBar.SetActive (true);

				correctCircleScaler.transform.parent.localPosition = new Vector3 (0.0f, -130.0f, 0.0f);
				correctCircleScaler.transform.Find ("Label").gameObject.SetActive (false);
				correctCircleScaler.transform.Find ("Sprite").gameObject.SetActive (true);
				break;
			case 5:
				diagram1stGame.gameObject.SetActive (false);
				diagram2ndGame.gameObject.SetActive (false);
				diagram3rdGame.gameObject.SetActive (false);
				diagram4thGame.gameObject.SetActive (false);
				diagram5thGame.gameObject.SetActive (true);
				diagram6thGame.gameObject.SetActive (false);

				currentDiagram = diagram5thGame;
				currentDiagram.Reset ();
				buttons.DisableAllButtons();
				combos [0].transform.parent.gameObject.SetActive (true);
				micBar.SetActive (true);

				correctCircleScaler.transform.parent.localPosition = new Vector3 (0.0f, -90.0f, 0.0f);
				correctCircleScaler.transform.Find ("Label").gameObject.SetActive (false);
				correctCircleScaler.transform.Find ("Sprite").gameObject.SetActive (true);
				break;
			case 6:
				diagram1stGame.gameObject.SetActive (false);
				diagram2ndGame.gameObject.SetActive (false);
				diagram3rdGame.gameObject.SetActive (false);
				diagram4thGame.gameObject.SetActive (false);
				diagram5thGame.gameObject.SetActive (false);
				diagram6thGame.gameObject.SetActive (true);

				currentDiagram = diagram6thGame;
				// The queue must be emptied and refilled before Reset. With chordCount at 0,
				// GamesWithGuitarSpeedTest only adds chords, up to five.
				diagram6thGame.chordList.Clear ();
				GamesWithGuitarSpeedTest ();
				diagram6thGame.Reset ();
				buttons.DisableAllButtons();
				// Mode 6 never builds a combo, so the combo markers stay hidden.
				combos [0].transform.parent.gameObject.SetActive (false);
				micBar.SetActive (true);
				break;

		}
		// With combo at 0, this hides all three combo markers.
		UpdateCombo ();

		games.ShowReadyScreen ();

		// This label matches the bonus that CorrectAnswer passes to games.PlusTime: 6 seconds in
		// modes 2 and 3, 5 in the rest.
		if (Games.gameType == 3 || Games.gameType == 2) {
			plusSecondScaler.transform.Find ("Label").GetComponent<UILabel> ().text = "+6";
		} else {
			plusSecondScaler.transform.Find ("Label").GetComponent<UILabel> ().text = "+5";
		}


	}

	public void StopGame(bool disableMic) {
		// Only modes 4–6 run the microphone processor.
		if (Games.gameType >= 4) {
			guitarSignalProcessor.StopGame (disableMic);
		}
	}

	//call after deconstructing and constructing game
	public void InitMic () {
		if (Games.gameType < 4) {
			return;
		}
		if (guitarSignalProcessor == null && currentDiagram == null) {
			return;
		}

		switch (Games.gameType) {
			case 4:
				// Each mic mode hands the processor its own view before the pack is loaded into
				// it.
				guitarSignalProcessor.Init (diagram4thGame);
				break;
			case 5:
				guitarSignalProcessor.Init (diagram5thGame);
				break;
			case 6:
				guitarSignalProcessor.Init (diagram6thGame);
				break;
		}
		guitarSignalProcessor.AddChords (chordsSystem);
	}

	public void CorrectAnswer () {
		if (Games.gameType == 1) {
			synth.PlayChord (right);
		}
		else {
			soundController.PlayOneShot (SoundController.Sounds.GoodCLick);
		}

		// Mode 6 shows no circle and never raises combo, so it always goes to ChangeChord at once,
		// with no delay.
		if (Games.gameType != 6) {
			ShowAndHideCircle();
		}

		chordCount++;
		scoreLabel.text = "" + chordCount;

		if (Games.gameType != 6) {
			combo++;
		}

		// Example: the first and second correct answers show combos[0] and combos[1] and go to
		// NewChord. The third shows combos[2], resets combo to 0 and goes to NewLevel.
		if (combo == 3) {
			if (!TimeScript.unlimited) {
				plusSecondScaler.ScaleInOut ("");
			}
			// This runs before combo is reset, so the third marker appears. DropCombo hides all of
			// them 0.5 s later.
			UpdateCombo ();
			combo = 0;
			// Modes 4 and 5 keep prev1 so that GamesWithGuitar still avoids repeating the last
			// chord after a level-up.
			if (Games.gameType != 4 && Games.gameType != 5) {
				prev1.name = null;
			}
			prev2.name = null;

			if (Games.gameType == 3 || Games.gameType == 2) {
				games.PlusTime (6);
			}
			else {
				games.PlusTime (5);
			}
			StartCoroutine (NewLevel ());
		}

		else {

			UpdateCombo ();

			if (Games.gameType != 6) {
				StartCoroutine (NewChord ());
			}

			else {
				ChangeChord ();
			}
		}
	}

	public void WrongAnswer() {
		// A wrong answer costs one second and breaks the streak. It also clears the recent-chord
		// memory, so in modes 1–3 GamesFirstThree next picks the newest chord again.
		games.MinusTime (1);
		combo = 0;
		UpdateCombo ();
		buttons.ResetPressed ();
		if (Games.gameType != 4 && Games.gameType != 5) {
				prev1.name = null;
			}
		prev2.name = null;

		currentDiagram.Shake ();
		// Modes 1–3 play the fail sound here.
		if (Games.gameType <= 3) {
			soundController.PlayOneShot (SoundController.Sounds.Fail);
		}

	}

	IEnumerator DropCombo () {
		yield return new WaitForSeconds (0.5f);
		UpdateCombo ();
	}

	/// <summary>
	/// Only ever turns markers on while combo is positive. They are all switched off together once
	/// combo returns to 0. combo must stay between 0 and 3 to index combos.
	/// </summary>
	private void UpdateCombo () {
		if (combo == 0) {
			combos [0].SetActive (false);
			combos [1].SetActive (false);
			combos [2].SetActive (false);
		} else {
			combos [combo - 1].SetActive (true);
		}
	}

	/// <summary>
	/// The 0.4 s pause separates the feedback for one answer from the next chord. In modes 4 and 5,
	/// level counts every new chord.
	/// </summary>
	public IEnumerator NewChord () {
		yield return new WaitForSeconds (0.4f);

		if (Games.gameType == 4 || Games.gameType == 5) {
			++level;
		}

		ChangeChord ();
	}

	IEnumerator NewLevel () {
		// Waits only when level is 1 or 2 at a level-up; otherwise it moves on at once.
		if (level > 0 && level < 3)
			yield return new WaitForSeconds (0.8f);
		++level;

		StartCoroutine (DropCombo ());

		IsPresentChord ();
	}

	public void IsPresentChord () {
		// In modes 1–3, if the pack still has a chord at the new level, it is shown on the present
		// screen. Once the pack is exhausted, or in modes 4–5, play just continues with a new
		// chord.
		if (level < chordsSystem.Count && Games.gameType <= 3) {
			PresentChord (chordsSystem [level]);
		} else {
			StartCoroutine (NewChord ());
		}
	}

	public void PresentScreenClicked () {
		// The first click moves from level 0 to 1 and presents chordsSystem[1] with pause set to
		// false.
		if (!firstLevel) {
			firstLevel = true;
			++level;
			PresentChord (chordsSystem [level], false);
		}
		else {
			games.ClosePresentScreen ();
		}
	}

	private void PresentChord (Chords chordToPresent, bool pause=true) {
		games.ShowPresentScreen (chordToPresent, pause);
	}

	private void ShowAndHideCircle () {
		correctCircleScaler.ScaleInOut (right.name);

		if (Games.gameType == 1) {
			diagram1stGame.ExplodeDots();
		}
	}

	/////////////////////////////////////////////
	//chord change DIAGRAMS
	/////////////////////////////////////////////

	public void ChangeChord () {
		// Only mode 4 and 5 selection sets this index into chordsSystem; the other modes pass 0 to
		// Present.
		int indexOfBetterNote = 0;
		if (Games.gameType <= 3) {
			GamesFirstThree ();
		}
		else if (Games.gameType == 4 || Games.gameType == 5) {
			indexOfBetterNote = GamesWithGuitar ();
		}
		else if (Games.gameType == 6) {
			GamesWithGuitarSpeedTest ();
		}

		
		currentDiagram.Present (right, indexOfBetterNote);
		buttons.NewRound ();
	}

	void GamesFirstThree () {
		//pierwsze 3 typy gry

		right.name = null;

		// Rebuilds the candidates each round: copy the pack, keep the first level+1 chords, then
		// drop the recent ones.
		if (tempChord == null) {
			tempChord = new List<Chords> ();
		}
		tempChord.Clear ();

		tempChord.AddRange (chordsSystem);

		// Example: with five chords and level 1, RemoveRange(2, 3) leaves indices 0 and 1.
		if (level + 1 < tempChord.Count) {
			tempChord.RemoveRange (level + 1, tempChord.Count - 1 - level);
		}

		if (prev1.name != null) {
			// List.Remove compares the structs field by field. Copies taken from the same pack
			// share one strings array, so they match.
			tempChord.Remove (prev1);
		}

		if (prev2.name != null) {
			tempChord.Remove (prev2);
		}

		// Right after a level-up or a wrong answer, combo is 0 and the recent slots are empty, so
		// tempChord[level] is the newest chord. Example at level 2 with chords c0, c1, c2: the
		// first pick is c2. The next is random from c0 and c1, say c0, and then only c1 is left.
		if (combo == 0 && level < tempChord.Count) {
			right = tempChord [level];
		} else {
			if (tempChord.Count != 0) {
				right = tempChord [RandomNumber (tempChord.Count)];
			} else {
				// If every unlocked chord was excluded, the last chord is repeated.
				right = prev1;
			}
		}
		// Only the two empty slots are filled, so once both are set they stay fixed until
		// CorrectAnswer or WrongAnswer clears them.
		if (prev1.name == null) {
			prev1 = right;
		} else if (prev2.name == null) {
			prev2 = right;
		}
	}

	int GamesWithGuitar () {
		if (tempChord == null) {
			tempChord = new List<Chords> ();
		}
		tempChord.Clear ();

		// Uses the whole pack, minus the previous chord only; level does not limit the choice
		// here.
		tempChord.AddRange (chordsSystem);

		if (prev1.name != null) {
			tempChord.Remove (prev1);
		}

		// In pack 0, when there is no previous chord, the choice is fixed at index 1 of the
		// filtered list.
		if (prev1.name == null && Games.levelNumber == 0) {
			right = tempChord [1];
		}
		else {
			right = tempChord [RandomNumber (tempChord.Count)];
		}

		// Returns the position of the target in the full pack, matched by name. The first match
		// wins, and the result is -1 if no name matches.
		int ind = chordsSystem.FindIndex (item => item.name == right.name);
		prev1 = right;
		return ind;
	}

	//the chords to play in turn: the one played leaves, a new one (not the last again) comes at the end
	void GamesWithGuitarSpeedTest () {
		// Works on the view's own list, so AddChord and RemoveChord change the same queue this
		// loop checks.
		List<Chords> next = diagram6thGame.chordList;
		// On the first fill chordCount is 0, so nothing is removed; every later call drops one
		// chord and tops the queue back up to five.
		if (chordCount > 0) {
			diagram6thGame.RemoveChord ();
		}
		while (next.Count < 5) {
			tempChord.Clear ();
			tempChord.AddRange (chordsSystem);
			if (next.Count > 0) {
				// Leaving out the queue's last chord keeps two equal chords from standing next to
				// each other.
				tempChord.Remove (next [next.Count - 1]);
			}
			diagram6thGame.AddChord (tempChord [RandomNumber (tempChord.Count)]);
		}
	}
		
	/////////////////////////////////////////////
	//guzikowe chordy
	/////////////////////////////////////////////

	public void ShowButtonText () {
		//wrzuc teksty na 1-3 guziki (nie dopuszczaj do powtorzen)
		//nadaj jeden z guzikow za prawidlowy

		alreadyButton1.name = null;
		// Each round starts with no distractors, so they are drawn fresh.
		alreadyButton2.name = null;

		int nr = 4;
		// The number of visible buttons grows with level and is capped at four: level 0 gives 1
		// button, 1 gives 2, 2 gives 3, and 3 or more gives 4.
		if (level < 4) {
			nr = level + 1;
		}
		else {
			nr = 4;
		}
		correct = RandomNumber (nr);

		tempChord.Clear ();
		// Distractors come from the unlocked chords with the right chord removed.
		tempChord.AddRange (chordsSystem);

		if (level + 1 < tempChord.Count) {
			tempChord.RemoveRange (level + 1, tempChord.Count - 1 - level);
		}

		tempChord.Remove (right);


		if (nr == 3) {
			buttons.Recalculate (3);//extra, zeby pozycjonowalo pierwszy guzik
		}
		else {
			buttons.Recalculate (4);
		}



		buttons.buttons[correct].transform.Find ("Label").GetComponent<UILabel> ().text	= right.name;
		buttons.SetCorrect (correct);


		// Buttons past nr are hidden, and each visible one is recoloured. Every slot except the
		// correct one gets a distractor.
		for (int i = 0; i < buttons.buttons.Length; ++i) {
			if (i >= nr) {
				buttons.buttons [i].gameObject.SetActive (false);
			}
			else {
				buttons.buttons [i].gameObject.SetActive (true);
				buttons.ColorButtonsBack (i);


				if (i == correct)
					continue;

				// Only two distractors are remembered, which is enough for the third wrong slot at
				// nr 4. Example with correct slot 2: slot 0 takes X, slot 1 excludes X and takes
				// Y, and slot 3 excludes X and Y.
				if (alreadyButton1.name != null) {
					tempChord.Remove (alreadyButton1);
				}
				if (alreadyButton2.name != null) {
					tempChord.Remove (alreadyButton2);
				}

				int rand = RandomNumber (tempChord.Count);

				if (alreadyButton1.name == null) {
					alreadyButton1 = tempChord [rand];
				} else if (alreadyButton2.name == null) {
					alreadyButton2 = tempChord [rand];
				}

				buttons.SetText (i, tempChord [rand].name);
			}
		}
	}


	// na guzikach dla tappackow
	public void PlayNote (int str, int fret, int startingFret) {
		//for starting from first string first fret, should be 0, 0, 1
		synth.PlayNote (str, fret, startingFret);
	}

	public void PlayChord (Chords chord, float delay) {
		StartCoroutine (PlayChordCoroutine (chord, delay));
	}

	// na guziku gdy pierwszy raz odpowiesz zle
	public void PlayChordAgain () {
		// Replays the current target with no delay.
		StartCoroutine (PlayChordCoroutine (right, 0f));
	}

	IEnumerator PlayChordCoroutine (Chords chord, float delay) {
		yield return new WaitForSeconds (delay);
		// The mode 2 view shows its wave just as the chord starts.
		if (Games.gameType == 2) {
			diagram2ndGame.ShowWave ();
		}
		synth.PlayChord (chord);
	}

	/////////////////////////////////////////////
	//REST
	/////////////////////////////////////////////

	int RandomNumber (int max) {
		// System.Random.Next(max) returns a value from 0 to max-1.
		return rand.Next (max);
	}

	void SetChordsSystem () {
		chordsSystem = GetChords(Games.levelNumber);
	}

	public Chords GetChord(int pack, int chord) {
		List<Chords> chords = GetChords (pack);
		// The chord number is 1-based, so GetChord(p, 1) returns the first entry of pack p.
		return chords [chord - 1];
	}

	/// <summary>
	/// Builds a new list on every call, so callers may change the result freely. A pack number with
	/// no case gives an empty list. Every entry sets name, the six string values and fret, and
	/// leaves barre at 0 and type at None.
	/// </summary>
	List<Chords> GetChords (int packType=0) {
		List<Chords> output = new List<Chords> ();
		switch (packType) {
			case 0:
				//basic chords
				output.Add (new Chords (7, ChordLibrary.ChordType.Major, "G", 3, 0, 0, 0, 2, 3, 0, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.Major, "D", 2, 3, 2, 0, -1, -1, 0, 0));
				output.Add (new Chords (4, ChordLibrary.ChordType.Minor,"Em", 0, 0, 0, 2, 2, 0, 0, 0));
				output.Add (new Chords (0, ChordLibrary.ChordType.Major, "C", 0, 1, 0, 2, 3, -1, 0, 0));
				break;
			case 1:
				output.Add (new Chords (9, ChordLibrary.ChordType.Major, "A", 0, 2, 2, 2, 0, -1, 0, 0));
				output.Add (new Chords (4, ChordLibrary.ChordType.Major,"E", 0, 0, 1, 2, 2, 0, 0, 0));
				output.Add (new Chords (9, ChordLibrary.ChordType.Minor,"Am", 0, 1, 2, 2, 0, -1, 0, 0));
				output.Add (new Chords (5, ChordLibrary.ChordType.Major,"F", 1, 1, 2, 3, -1, -1, 0, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.Minor,"Dm", 1, 3, 2, 0, -1, -1, 0, 0));
				break;
		
			case 2:
				//power chords
				output.Add (new Chords (7, ChordLibrary.ChordType.Fifth, "G5", -1, -1, -1, -1, 3, 1, 3, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.Fifth, "D5", -1, -1, 2, 0, -1, -1, 0, 0));
				output.Add (new Chords (4, ChordLibrary.ChordType.Fifth, "E5", -1, -1, -1, -1, 2, 0, 0, 0));
				output.Add (new Chords (0, ChordLibrary.ChordType.Fifth, "C5", -1, -1, -1, 3, 1, -1, 3, 0));
				output.Add (new Chords (9, ChordLibrary.ChordType.Fifth, "A5", -1, -1, -1, 2, 0, -1, 0, 0));
				break;
		
			case 3:
				//dom 7 chords
				output.Add (new Chords (7, ChordLibrary.ChordType.Seventh, "G7", 1, 0, 0, 0, 2, 3, 0, 0));
				output.Add (new Chords (9, ChordLibrary.ChordType.Seventh, "A7", 0, 2, 0, 2, 0, -1, 0, 0));
				output.Add (new Chords (4, ChordLibrary.ChordType.Seventh, "E7", 0, 3, 1, 0, 2, 0, 0, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.Seventh, "D7", 2, 1, 2, 0, -1, -1, 0, 0));
				output.Add (new Chords (11, ChordLibrary.ChordType.Seventh, "B7", 2, 0, 2, 1, 2, -1, 0, 0));
				break;
		
			case 4:
				output.Add (new Chords (7, ChordLibrary.ChordType.Major, "G", 3, 3, 0, 0, 2, 3, 0, 0));
				output.Add (new Chords (0, ChordLibrary.ChordType.Add9, "Cadd9", 3, 3, 0, 2, 3, -1, 0, 0));
				output.Add (new Chords (4, ChordLibrary.ChordType.MinorSeventh,"Em7", 3, 3, 0, 2, 2, 0, 0, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.Sus4, "Dsus4", 3, 3, 2, 0, -1, -1, 0, 0));
				output.Add (new Chords (9, ChordLibrary.ChordType.SeventhSus4, "A7sus4", 3, 3, 0, 2, 0, -1, 0, 0));
				break;
		
			case 5:
				output.Add (new Chords (0, ChordLibrary.ChordType.MajorSeventh, "Cmaj7", 0, 0, 0, 2, 3, -1, 0, 0));
				output.Add (new Chords (5, ChordLibrary.ChordType.MajorSeventh, "Fmaj7", 0, 1, 2, 3, -1, -1, 0, 0));
				output.Add (new Chords (9, ChordLibrary.ChordType.MajorSeventh,"Amaj7", 0, 2, 1, 2, 0, -1, 0, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.MajorSeventh, "Dmaj7", 2, 2, 2, 0, -1, -1, 0, 0));
				output.Add (new Chords (7, ChordLibrary.ChordType.MajorSeventh, "Gmaj7", 2, 0, 0, 0, 2, 3, 0, 0));
				break;

			case 6:
				//power chords
				output.Add (new Chords (5, ChordLibrary.ChordType.Fifth, "F5", -1, -1, -1, -1, 3, 1, 0, 0));
				output.Add (new Chords (10, ChordLibrary.ChordType.Fifth, "Bb5", -1, -1, -1, 3, 1, -1, 0, 0));
				output.Add (new Chords (9, ChordLibrary.ChordType.Fifth, "A5(5th)", -1, -1, -1, -1, 3, 1, 5, 0));
				output.Add (new Chords (3, ChordLibrary.ChordType.Fifth, "Eb5", -1, -1, 3, 1, -1, -1, 0, 0));
				output.Add (new Chords (2, ChordLibrary.ChordType.Fifth, "D5(5th)", -1, -1, -1, 3, 1, -1, 5, 0));
				break;

			case 7:
				output.Add (new Chords (6, ChordLibrary.ChordType.Fifth, "F#5", -1, -1, -1, -1, 4, 2, 0, 0));
				output.Add (new Chords (1, ChordLibrary.ChordType.Fifth, "C#5", -1, -1, -1, 3, 1, -1, 4, 0));
				output.Add (new Chords (8, ChordLibrary.ChordType.Fifth, "G#5", -1, -1, -1, -1, 3, 1, 4, 0));
				output.Add (new Chords (11, ChordLibrary.ChordType.Fifth, "B5", -1, -1, -1, 4, 2, -1, 0, 0));
				output.Add (new Chords (4, ChordLibrary.ChordType.Fifth, "E5(7th)", -1, -1, -1, 3, 1, -1, 7, 0));
				break;	

			case 8:
				output.Add (new Chords(11, ChordLibrary.ChordType.Major, "B", 1, 3, 3, 3, 1, -1, 2, 0));
				output.Add (new Chords(11, ChordLibrary.ChordType.Minor, "Bm", 1, 2, 3, 3, 1, -1, 2, 0));
				output.Add (new Chords(0, ChordLibrary.ChordType.Major, "C", 1, 3, 3, 3, 1, -1, 3, 0));
				output.Add (new Chords(0, ChordLibrary.ChordType.Minor, "Cm", 1, 2, 3, 3, 1, -1, 3, 0));
				output.Add (new Chords(2, ChordLibrary.ChordType.Major, "D", 1, 3, 3, 3, 1, -1, 5, 0));
				output.Add (new Chords(3, ChordLibrary.ChordType.Major, "D#", 1, 3, 3, 3, 1, -1, 6, 0));
				break;	

			case 9:
				output.Add (new Chords(10, ChordLibrary.ChordType.Major, "Bb", 1, 3, 3, 3, 1, -1, 1, 0));
				output.Add (new Chords(10, ChordLibrary.ChordType.Minor, "Bbm", 1, 2, 3, 3, 1, -1, 1, 0));
				output.Add (new Chords(1, ChordLibrary.ChordType.Major, "C#", 1, 3, 3, 3, 1, -1, 4, 0));
				output.Add (new Chords(1, ChordLibrary.ChordType.Minor, "C#m", 1, 2, 3, 3, 1, -1, 4, 0));
				output.Add (new Chords(2, ChordLibrary.ChordType.Minor, "Dm", 1, 2, 3, 3, 1, -1, 5, 0));
				break;	

			case 10:
				output.Add (new Chords(5, ChordLibrary.ChordType.Major, "F", 1, 1, 2, 3, 3, 1, 1, 0));
				output.Add (new Chords(5, ChordLibrary.ChordType.Minor, "Fm", 1, 1, 1, 3, 3, 1, 1, 0));
				output.Add (new Chords(7, ChordLibrary.ChordType.Major, "G", 1,1, 2, 3, 3, 1, 3,0));
				output.Add (new Chords(7, ChordLibrary.ChordType.Minor, "Gm", 1, 1, 1, 3, 3, 1, 3, 0));
				output.Add (new Chords(9, ChordLibrary.ChordType.Minor, "Am", 1,1, 1, 3, 3, 1, 5, 0));
				break;	
			case 11:
				output.Add (new Chords(6, ChordLibrary.ChordType.Major, "F#", 1, 1, 2, 3, 3, 1, 2, 0));
				output.Add (new Chords(6, ChordLibrary.ChordType.Minor, "F#m", 1, 1, 1, 3, 3, 1, 2, 0));
				output.Add (new Chords(8, ChordLibrary.ChordType.Major, "G#", 1, 1, 2, 3, 3, 1, 4, 0));
				output.Add (new Chords(8, ChordLibrary.ChordType.Minor, "G#m", 1, 1, 1, 3, 3, 1, 4, 0));
				output.Add (new Chords(9, ChordLibrary.ChordType.Major, "A", 1,1, 2, 3, 3, 1, 5, 0));
				break;	

		}
		return output;
	}

	/// <summary>
	/// The common view contract for the six diagram games, reached through currentDiagram.
	/// </summary>
	public interface Diagram {
		void Reset ();
		void Present (Chords chord, int index);
		void Shake ();
		void ChangeDiagram ();
	}

	/// <summary>
	/// Members for showing a chord and marking it right, wrong or by string with a colour.
	/// </summary>
	public interface GuitarSignal {
		void Wrong ();
		void Correct ();
		void HighLightString (int str, Color color);
		Chords presentChord {get;set;}
	}

}
