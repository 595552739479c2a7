/*
 * Acts as one button in either of two chord pickers. A top-list button shows a note name and
 * selects a root by id. A lower-list button shows a chord quality and selects by that quality. On
 * a click, the button highlights itself and asks mainLibrary to show and centre the chord. Each
 * list keeps its current button in mainLibrary, prevChordLine1 or prevChordLine2, so selecting one
 * button dims the one picked before it in the same list. mainLibrary must be set before any click.
 */
using UnityEngine;
using Drasaren.WelEvaluator;

public class ChordButton : MonoBehaviour 
{
	public int id;
	public UILabel text;
	public bool topList = true;
	
	public ChordLibrary.ChordType chordQuality = ChordLibrary.ChordType.None;
	
	public MainLibrary mainLibrary { get; set; }


	
	void Awake()
	{
		text.color = Color.grey;
	}
	
	public void Generate(int letter)
	{
		// The note name depends on the language and sharp settings at call time. It does not
		// change if those settings change later.
		text.text = Tuner.getNote(letter, GUIChooser.conventionLanguage, MainLibrary.sharp);
	}

	public void Generate(ChordLibrary.ChordType quality)
	{
		chordQuality = quality;
		text.fontSize = 50;
		
		// A quality with no case here keeps the label's previous text.
		switch(chordQuality)
		{
			case ChordLibrary.ChordType.Major:
				text.text = "major";
				break;
			case ChordLibrary.ChordType.Minor:
				text.text = "minor";
				break;
			case ChordLibrary.ChordType.Fifth:
				text.text = "5";
				break;
			case ChordLibrary.ChordType.Seventh:
				text.text = "7";
				break;
			case ChordLibrary.ChordType.MajorSeventh:
				text.text = "maj7";
				break;
			case ChordLibrary.ChordType.MinorSeventh:
				text.text = "m7";
				break;
			case ChordLibrary.ChordType.Sus4:
				text.text = "sus4";
				break;
			case ChordLibrary.ChordType.Add9:
				text.text = "add9";
				break;
			case ChordLibrary.ChordType.Sus2:
				text.text = "sus2";
				break;
			case ChordLibrary.ChordType.SeventhSus4:
				text.text = "7sus4";
				break;
			case ChordLibrary.ChordType.MajorFirstInversion:
				text.text = "/";
				break;
			case ChordLibrary.ChordType.SeventhSharp9:
				text.text = "7#9";
				break;
			case ChordLibrary.ChordType.Seventh9:
				text.text = "9";
				break;
		}
	}
	
	public void Clicked()
	{
		HighLightButton();

		if(topList) 
		{
			// The top list sends its id with no quality. The lower list sends -1 with its quality.
			mainLibrary.ShowChord(id, ChordLibrary.ChordType.None);
			mainLibrary.CenterOn(true, id);
		}
		else 
		{
			mainLibrary.ShowChord(-1, chordQuality); 
			mainLibrary.CenterOn(false, id);
		}
	}
	
	public void HighLightButton()
	{
		DisableHighLight();
		text.color = Color.white;
		if(topList)	
		{
			// Only top-list buttons switch to the bold font.
			text.trueTypeFont = mainLibrary.boldFont;
			text.depth = 25;
		}
		
		// Recorded after dimming, so the next click in this list dims this button.
		if(topList)		mainLibrary.prevChordLine1 = this;
		else			mainLibrary.prevChordLine2 = this;
	}
	
	private void DisableHighLight()
	{
		UILabel prevLabel = null;
		
		//Get previous selection
		if(topList)
		{
			if(mainLibrary.prevChordLine1 != null)
				prevLabel =  mainLibrary.prevChordLine1.transform.Find("Label").GetComponent<UILabel>();
		}
		else
		{
			if(mainLibrary.prevChordLine2 != null)
				prevLabel =  mainLibrary.prevChordLine2.transform.Find("Label").GetComponent<UILabel>();
		}
		
		if(prevLabel != null)
		{
			prevLabel.color = Color.grey;
			prevLabel.trueTypeFont = mainLibrary.normalFont;
			prevLabel.depth = 20;
		}
	}
}
