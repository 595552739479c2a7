/*
 * Sets up one row of a scrollable tuning list: either a header for a tuning set or a sub-level row
 * that shows a tuning's notes. The setup methods store the tuning's MIDI numbers in `midi` and
 * turn each one into a note name plus a superscript octave digit through Tuner. They then hide the
 * note slots that the string count leaves unused. The three sub-level setup methods all end with
 * the row deactivated, and ChangeStatus re-shows its button when the set is opened. Delete and
 * NewCustomTuning both work on the same three PlayerPrefs custom tuning slots (CustomT_0 to
 * CustomT_2).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Drasaren.WelEvaluator;

public class TuningListItem : MonoBehaviour
{
	public string names{get;set;}
	public int[] midi{get;set;}
	public bool isOpen{get;set;}
	
	private Vector2 defaultScale;
	/// <summary>
	/// Cached in Awake, so SetHeaderDefault and the Sub* methods that use it must run after Awake.
	/// </summary>
	private Transform mTransform;
	
	public UILabel headerTitle;
	public UILabel title;
	public GameObject[] notesObj;
	public UILabel[] notesLetter;
	
	public UISprite buttonBG;
	public UISprite background;
	
	public TuningListItem()
	{
	}
	
	void Awake()
	{
		mTransform = transform;
	}
	
	// Set Item as header
	public void SetHeader(string nameOfSet, bool open)
	{
		// Only the exact key "a0__stan0" gets the standard layout; every other name goes through
		// SetHeaderDefault.
		switch(nameOfSet)
		{
		case "a0__stan0":
			SetStandardHeader();
			break;
		default:
			// Each new header should be added individually, currently just a header type
			SetHeaderDefault(nameOfSet, open);
			break;
		}
	}
	
	// Standard header layout
	private void SetStandardHeader()
	{
		// Standard six-string tuning as MIDI numbers. Slot 0 of notesLetter is kept for the
		// combined one-line text used above eight strings, so the six notes go into slots 1 to 6
		// and slots 7 and 8 are hidden.
		midi = new int[]{40,45,50,55,59,64};	
		notesObj[7].gameObject.SetActive(false);
		notesObj[8].gameObject.SetActive(false);
		for(int i=0;i<6;i++)
			notesLetter[i + 1].text = string.Empty +  Tuner.getNote(midi[i], GUIChooser.conventionLanguage, GUIChooser.conventionSharp) ;
		
		headerTitle.gameObject.SetActive(false);		
		
		title.text = Localization.Get("stan0");
		// Started after the title text is set; the coroutine moves the title and the note
		// container afterwards.
		StartCoroutine(ChangeStandard());
	}
	
	IEnumerator ChangeStandard () {
		// Waits two end-of-frame points before shifting the title and the notes' shared parent 60
		// units left.
		yield return new WaitForEndOfFrame();
		
		yield return new WaitForEndOfFrame();
		
		title.transform.localPosition = new Vector3(title.transform.localPosition.x - 60, title.transform.localPosition.y, title.transform.localPosition.z);
		notesObj[0].transform.parent.localPosition = new Vector3(notesObj[0].transform.parent.localPosition.x - 60, notesObj[0].transform.parent.localPosition.y, notesObj[0].transform.parent.localPosition.z);	
	}
	
	private void SetCustomHeader(bool open)
	{
		// Closed shows the shop icon at 65x65 and routes taps to the store. Open makes the button
		// background transparent at 80x80 and routes taps to the custom tuning list.
		headerTitle.text = Localization.Get("cust0");
		
		for(int i=0;i<=8;i++)
		{
			notesObj[i].SetActive(false);
		}
		
		if(!open)
		{
			buttonBG.spriteName = "icon_shop";
			buttonBG.color = Color.white;
			buttonBG.width = 65;
			buttonBG.height = 65;
			
			ScrollButton scrollButton = background.transform.GetComponent<ScrollButton>();
			if(scrollButton != null)
				scrollButton.id = ButtonScript.Button.TuningStoreButton;
		}
		else
		{
			buttonBG.color = new Color(0f,0f,0f,0f);
			buttonBG.width = 80;
			buttonBG.height = 80;
			
			ScrollButton scrollButton = background.transform.GetComponent<ScrollButton>();
			if(scrollButton != null)
				scrollButton.id = ButtonScript.Button.ShowCustomeTuningList;	
		}
		
		title.gameObject.SetActive(false);
	}
	
	private void SetHeaderDefault(string nameOfSet, bool open)
	{
		title.gameObject.SetActive(false);

		// Drops the first four characters to form the localization key, e.g. "a0__stan0" gives
		// "stan0". A name shorter than four characters throws here.
		headerTitle.text = Localization.Get(nameOfSet.Substring(4));
		// Names the scene object after the set key so other code can read it from transform.name.
		mTransform.name = nameOfSet;
		
		for(int i=0;i<=8;i++)
		{
			notesObj[i].SetActive(false);
		}
		
		if(!open)
		{
			buttonBG.spriteName = "icon_shop";
			buttonBG.color = Color.white;
			buttonBG.width = 65;
			buttonBG.height = 65;
			
			ScrollButton scrollButton = background.transform.GetComponent<ScrollButton>();
			if(scrollButton != null)
				scrollButton.id = ButtonScript.Button.TuningStoreButton; // Store
		}
		else
		{
			buttonBG.spriteName = "arrowdown";
			buttonBG.color = Color.white;
			buttonBG.width = 80;
			buttonBG.height = 80;
			
			// Unlike the closed branch, this looks up a child named "BG" under this row instead of
			// using the background field.
			ScrollButton scrollButton = mTransform.Find("BG").GetComponent<ScrollButton>();
			if(scrollButton != null)
				scrollButton.id = ButtonScript.Button.HideTuningSubLevel;
		}
	}
	
	/// <summary>
	/// Fills a tuning row from noteList. The array reference itself becomes `midi`, so later
	/// changes to the caller's array show here.
	/// </summary>
	public void SetSubLevel(string nameOfSet, bool open, int[] noteList, int strings)
	{
		midi = noteList;
		string temp_name = Localization.Get(nameOfSet);
		// Replaces the literal "[b]" marker in the localized name with a plain "b".
		temp_name = temp_name.Replace("[b]", "b");
		
		title.text =temp_name;
		if(strings <= 8)
		{
			// Up to eight strings, each note gets its own label at index i + 1. A tuning with six
			// notes fills labels 1 to 6.
			for(int i = 0; i < midi.Length; i++)
			{
				notesLetter[i + 1].text = Tuner.getNote(midi[i], GUIChooser.conventionLanguage, GUIChooser.conventionSharp);
				int octave = Tuner.getOctave(midi[i]);
				// Octaves 0 to 9 add a superscript digit, so an octave of 2 shows the note
				// followed by "²". Any other value adds no suffix.
				switch(octave)
				{
				case 0:
					notesLetter[i + 1].text += '⁰';
					break;
				case 1:
					notesLetter[i + 1].text += '¹';
					break;
				case 2:
					notesLetter[i + 1].text += '²';
					break;
				case 3:
					notesLetter[i + 1].text += '³';
					break;
				case 4:
					notesLetter[i + 1].text += '⁴';
					break;
				case 5:
					notesLetter[i + 1].text += '⁵';
					break;
				case 6:
					notesLetter[i + 1].text += '⁶';
					break;
				case 7:
					notesLetter[i + 1].text += '⁷';
					break;
				case 8:
					notesLetter[i + 1].text += '⁸';
					break;
				case 9:
					notesLetter[i + 1].text += '⁹';
					break;
				default:
					break;
				}
			}
		}
		else
		{
			// Above eight strings, every note is joined into label 0, each followed by a space, so
			// three notes give "A¹ B² C³ " with a trailing space.
			notesObj[0].gameObject.SetActive(true);
			notesLetter[0].text = string.Empty;
			
			for(int i = 0; i < midi.Length; i++)
			{
				notesLetter[0].text += string.Empty +  Tuner.getNote(midi[i], GUIChooser.conventionLanguage, GUIChooser.conventionSharp);
				int octave = Tuner.getOctave(midi[i]);
				switch(octave)
				{
				case 0:
					notesLetter[0].text += '⁰';
					break;
				case 1:
					notesLetter[0].text += '¹';
					break;
				case 2:
					notesLetter[0].text += '²';
					break;
				case 3:
					notesLetter[0].text += '³';
					break;
				case 4:
					notesLetter[0].text += '⁴';
					break;
				case 5:
					notesLetter[0].text += '⁵';
					break;
				case 6:
					notesLetter[0].text += '⁶';
					break;
				case 7:
					notesLetter[0].text += '⁷';
					break;
				case 8:
					notesLetter[0].text += '⁸';
					break;
				case 9:
					notesLetter[0].text += '⁹';
					break;
				default:
					break;
				}
				
				notesLetter[0].text += " ";
			}
		}
		
		// For 3 to 7 strings, slots from strings + 1 up to 8 are hidden; 4 strings hides slots 5
		// to 8. Exactly 8, or fewer than 3, hides nothing. Above 8, slots 1 to 8 are hidden and
		// only the combined label 0 remains.
		if(strings == 3)
		{
			notesObj[4].SetActive(false);
			notesObj[5].SetActive(false);
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 4)
		{
				notesObj[5].SetActive(false);
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 5)
		{
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 6)
		{
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 7)
		{
			notesObj[8].SetActive(false);
		}
		else if(strings > 8)
		{
			notesObj[1].SetActive(false);
			notesObj[2].SetActive(false);
			notesObj[3].SetActive(false);
			notesObj[4].SetActive(false);
			notesObj[5].SetActive(false);
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		
		headerTitle.gameObject.SetActive(false);
		
		// A closed row hides its button; ChangeStatus(true) shows it again.
		if(!open)
		{
			buttonBG.gameObject.SetActive(false);
		}
		
		// Every sub-level row is left inactive and stays hidden until something activates it.
		mTransform.gameObject.SetActive(false);
	}
	
	public void ChangeStatus(bool open)
	{
		// Only opening does anything; ChangeStatus(false) leaves the button as it is.
		if(open)
		{
			buttonBG.gameObject.SetActive(true);
			buttonBG.color = new Color(0f,0f,0f,0f);
			buttonBG.width = 80;
			buttonBG.height = 80;
		}
	}
	
	public void SetSubCustom(string nameOfSet, bool open, int[] noteList, int strings)
	{
		
		// "empty" marks an unused custom slot. The row is hidden and the method returns before
		// `midi` or any label is touched.
		if(nameOfSet.Equals("empty"))
		{
			if(!open)
				buttonBG.gameObject.SetActive(false);
			
			mTransform.gameObject.SetActive(false);
			return;
		}
		
		midi = noteList;
		// Same four-character strip as SetHeaderDefault, but the rest is shown as the title
		// directly, without localization.
		title.text = nameOfSet.Substring(4,(nameOfSet.Length - 4));
		if(strings <= 8)
		{
			for(int i = 0; i < midi.Length; i++)
			{
				notesLetter[i + 1].text = Tuner.getNote(midi[i], GUIChooser.conventionLanguage, GUIChooser.conventionSharp);
				int octave = Tuner.getOctave(midi[i]);
				switch(octave)
				{
				case 0:
					notesLetter[i + 1].text += '⁰';
					break;
				case 1:
					notesLetter[i + 1].text += '¹';
					break;
				case 2:
					notesLetter[i + 1].text += '²';
					break;
				case 3:
					notesLetter[i + 1].text += '³';
					break;
				case 4:
					notesLetter[i + 1].text += '⁴';
					break;
				case 5:
					notesLetter[i + 1].text += '⁵';
					break;
				case 6:
					notesLetter[i + 1].text += '⁶';
					break;
				case 7:
					notesLetter[i + 1].text += '⁷';
					break;
				case 8:
					notesLetter[i + 1].text += '⁸';
					break;
				case 9:
					notesLetter[i + 1].text += '⁹';
					break;
				default:
					break;
				}
			}
		}
		else
		{
			notesObj[0].gameObject.SetActive(true);
			notesLetter[0].text = string.Empty;
			
			for(int i = 0; i < midi.Length; i++)
			{
				notesLetter[0].text += string.Empty +  Tuner.getNote(midi[i], GUIChooser.conventionLanguage, GUIChooser.conventionSharp);
				int octave = Tuner.getOctave(midi[i]);
				switch(octave)
				{
				case 0:
					notesLetter[0].text += '⁰';
					break;
				case 1:
					notesLetter[0].text += '¹';
					break;
				case 2:
					notesLetter[0].text += '²';
					break;
				case 3:
					notesLetter[0].text += '³';
					break;
				case 4:
					notesLetter[0].text += '⁴';
					break;
				case 5:
					notesLetter[0].text += '⁵';
					break;
				case 6:
					notesLetter[0].text += '⁶';
					break;
				case 7:
					notesLetter[0].text += '⁷';
					break;
				case 8:
					notesLetter[0].text += '⁸';
					break;
				case 9:
					notesLetter[0].text += '⁹';
					break;
				default:
					break;
				}
				
				notesLetter[0].text += " ";
			}
		}
		
		if(strings == 3)
		{
			notesObj[4].SetActive(false);
			notesObj[5].SetActive(false);
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 4)
		{
			notesObj[5].SetActive(false);
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 5)
		{
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 6)
		{
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		else if(strings == 7)
		{
			notesObj[8].SetActive(false);
		}
		else if(strings > 8)
		{
			notesObj[1].SetActive(false);
			notesObj[2].SetActive(false);
			notesObj[3].SetActive(false);
			notesObj[4].SetActive(false);
			notesObj[5].SetActive(false);
			notesObj[6].SetActive(false);
			notesObj[7].SetActive(false);
			notesObj[8].SetActive(false);
		}
		
		if(!open)
		{
			buttonBG.gameObject.SetActive(false);
		}
		
		mTransform.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Placeholder row for creating a new custom tuning: it only sets the button state and hides
	/// the row.
	/// </summary>
	public void SetSubNewCustom(bool open)
	{
		if(!open)
		{
			buttonBG.gameObject.SetActive(false);
		}
		
		mTransform.gameObject.SetActive(false);
	}
	
	public void DeletePressed()
	{
		// Walks exactly five parents up to reach TuningWindowScript, so this depends on the row's
		// depth in the hierarchy. Passes the object name so the delete window knows which row it
		// is.
		transform.parent.parent.parent.parent.parent.GetComponent<TuningWindowScript>().ShowDeleteWindow(true, transform.name);
	}
	
	public void Delete()
	{
		// Keeps the first four characters and appends "empty", e.g. "xxb_Mine" becomes
		// "xxb_empty". Character 2 of that prefix picks the slot: 'b', 'c' and 'd' map to slots 0,
		// 1 and 2.
		transform.name = transform.name.Substring(0,4) + "empty";
		if(transform.name[2] == 'b')
		{
			// The slot's name is reset to the "empty" marker and its six MIDI values to the same
			// defaults the standard header uses.
			PlayerPrefs.SetString("CustomT_0_Name", "empty");	
			PlayerPrefs.SetInt("CustomT_0_Midi0", 40);
			PlayerPrefs.SetInt("CustomT_0_Midi1", 45);
			PlayerPrefs.SetInt("CustomT_0_Midi2", 50);
			PlayerPrefs.SetInt("CustomT_0_Midi3", 55);
			PlayerPrefs.SetInt("CustomT_0_Midi4", 59);
			PlayerPrefs.SetInt("CustomT_0_Midi5", 64);
			
		}
		else if(transform.name[2] == 'c')
		{
			PlayerPrefs.SetString("CustomT_1_Name", "empty");	
			PlayerPrefs.SetInt("CustomT_1_Midi0", 40);
			PlayerPrefs.SetInt("CustomT_1_Midi1", 45);
			PlayerPrefs.SetInt("CustomT_1_Midi2", 50);
			PlayerPrefs.SetInt("CustomT_1_Midi3", 55);
			PlayerPrefs.SetInt("CustomT_1_Midi4", 59);
			PlayerPrefs.SetInt("CustomT_1_Midi5", 64);
		}
		else if(transform.name[2] == 'd')
		{					
			PlayerPrefs.SetString("CustomT_2_Name", "empty");	
			PlayerPrefs.SetInt("CustomT_2_Midi0", 40);
			PlayerPrefs.SetInt("CustomT_2_Midi1", 45);
			PlayerPrefs.SetInt("CustomT_2_Midi2", 50);
			PlayerPrefs.SetInt("CustomT_2_Midi3", 55);
			PlayerPrefs.SetInt("CustomT_2_Midi4", 59);
			PlayerPrefs.SetInt("CustomT_2_Midi5", 64);
		}
		
		// Runs even when character 2 matches no slot; then nothing was changed, and the row is
		// still hidden.
		PlayerPrefs.Save();
		
		gameObject.SetActive(false);
	}
	
	public void NewCustomTuning()
	{
		bool open = false;
		string tmpString = string.Empty; 
		
		// Stops at the first of the three slots whose name is "empty". A slot that was never saved
		// defaults to "empty" and so counts as free.
		for(int i = 0; i < 3; i ++)
		{
			tmpString = PlayerPrefs.GetString("CustomT_" + i + "_Name", "empty");
			if(tmpString.Equals("empty"))
			{
				open = true;
				break;
			}
		}
		
		if(open)
		{
			// A free slot starts creation through the child "BG" button. With all three slots
			// used, a warning with the key "maxCustom" is shown instead.
			transform.Find("BG").GetComponent<ScrollButton>().SpecialCustomButton();
		}
		else
		{
			WarningPopUp.ShowWarningWindow(true, string.Empty, "maxCustom");
		}
	}
}
