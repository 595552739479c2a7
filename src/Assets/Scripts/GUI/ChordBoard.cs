/*
 * Draws one guitar chord as a six-string, four-fret diagram, plays it through the synthesizer and
 * can turn the board sideways. Present is the main entry point. It sets each string's top mark,
 * string colour and dot height, packs which strings share each fret row into decimal digits, and
 * then unpacks those digits to give each dot a finger colour. It then calls ChangeHand, which
 * mirrors the board for the current hand setting and stretches the barre dot. Present also keeps
 * the chord in currentChord and its barre in barre, and PlayCurrentChord and ChangeHand read
 * these.
 */
using UnityEngine;

public class ChordBoard : MonoBehaviour
{
	/// <summary>
	/// Overwritten in Awake by the first dot's width. Every dot is reset to this width, and the
	/// barre dot is this wide plus its stretch.
	/// </summary>
	private int defaultWidth = 62;	//62
	public UILabel[] topLabels;		//vert	
	public UISprite[] verticals;	//circle
	public UISprite[] dotsSprite;	//Dot
	public UILabel[] fretNumbers;	//frets
	public GameObject topBar;
	
	private Diagrams.Chords currentChord;
	private int barre;
	
	private GuitarSynthesizer synth;
	
	/// <summary>
	/// Finger colours, taken in order by colorNumber in Present, so at most four dots get a colour.
	/// </summary>
	private Color32[] colors = new Color32[]{
		new Color32(255, 170, 51, 255),	//1st finger, orange
		new Color32(218, 82, 225, 255),	//2nd finger, purple
		new Color32(35, 174, 230, 255),	//3rd finger, blue
		new Color32(251, 121, 70, 255)	//4th finger, brown
	};
	
	void Awake()
	{
		defaultWidth = dotsSprite[0].width;
	}
	
	void Start()
	{
		// The synthesizer is found by tag once, so PlayCurrentChord works only after Start has
		// run.
		synth = GameObject.FindWithTag("Synthesizer").GetComponent<GuitarSynthesizer>();
	}
	
	//Present chord on diagram
	public void Present(Diagrams.Chords chord)
	{
		currentChord = chord;
		// One entry per fret row (index fret - 1), so a fretted string must lie on relative fret 1
		// to 4. Each entry packs the 1-based numbers of the strings on that row as decimal digits.
		int[] colorFingering = new int[4];	//For fourth fingering
		for(int i=0;i<6;i++)
		{
			//Reset dot size
			dotsSprite[i].gameObject.GetComponent<ThingsResizer>().Animate();
			dotsSprite[i].width = defaultWidth;
			
			int fret = chord.strings[i];
			// Strings marked -1 are muted and get a red, half-transparent line. Strings marked 0
			// are open. Neither shows a dot.
			if(fret == -1)
			{
				topLabels[i].text = "x";
				verticals[i].color = new Color32(255, 0, 0, 75);
				dotsSprite[i].gameObject.SetActive(false);
			}
			else if(fret == 0)
			{
				topLabels[i].text = "o";
				verticals[i].color = new Color32(176, 176, 176, 255);
				dotsSprite[i].gameObject.SetActive(false);
			}
			else //Fretted string
			{
				topLabels[i].text = " ";
				verticals[i].color = new Color32(176, 176, 176, 255);
				
				if(dotsSprite.Length > 0)	//If there are any dots
				{
					dotsSprite[i].gameObject.SetActive(true);
					
					//Set height of dot
					Vector3 pos = dotsSprite[i].transform.localPosition;
					// Each fret is 170 units lower than the one above: fret 1 is at y 265, fret 2
					// at 95 and fret 3 at -75.
					dotsSprite[i].transform.localPosition = new Vector3(pos.x, 265 - (fret - 1) * 170, pos.z);
				}
				
				// Strings below the barre string that sit on the same fret get no dot of their
				// own. The barre dot is stretched over them later in ChangeHand.
				if(i < chord.barre && fret == chord.strings[chord.barre]) //Hide dots covered by the barre
				{
					dotsSprite[i].gameObject.SetActive(false);
				}
				
				//Set dot colors for finger placements
				if(MainLibrary.fingering)
				{
					// The first string on a row fills the ones digit, the next the tens, and so
					// on. For example, strings 2 and then 4 on fret 2 give colorFingering[1] = 2
					// and then 2 + 40 = 42.
					if(colorFingering[fret - 1] > 99)
						colorFingering[fret - 1] += (i+1) * 1000;
					else if(colorFingering[fret - 1] > 9)
						colorFingering[fret - 1] += (i+1) * 100;
					else if(colorFingering[fret - 1] > 0)
						colorFingering[fret - 1] += (i+1) * 10;
					else if(colorFingering[fret - 1] == 0)
						colorFingering[fret - 1] += (i+1);
				}
				else //Set it to totally white
				{
					dotsSprite[i].color = Color.white;
				}
			}
		}
		
		//Apply dot colors for finger placements
		if(MainLibrary.fingering)
		{
			int colorNumber = 0; int colorString = 0;
			for(int i=0;i<4;i++)	//4 possible finger colors
			{
				// A barre takes the first colour for row 0, and that row's packed strings are not
				// coloured. Seventh9 chords skip this and colour row 0 like any other row.
				if(i == 0 && chord.barre > 0 && chord.type != ChordLibrary.ChordType.Seventh9 )	//It is barred
				{
					dotsSprite[chord.barre].color = colors[0]; colorNumber++;
				}
				else if(colorFingering[i] == 0)	//It is missed out
				{
					// When row 1 is empty, this counts the strings packed in rows 2 and 3. If
					// there are fewer than three, one colour is skipped so the later rows keep
					// their usual finger colours.
					if(i == 1) //For minor/major chords
					{
						if(colorFingering[i+1] > 99)
							colorString = 3;
						else if(colorFingering[i+1] > 9)
							colorString = 2;
						else if(colorFingering[i+1] > 0)
							colorString = 1;
						
						if(colorFingering[i+2] > 99)
							colorString += 3;
						else if(colorFingering[i+2] > 9)
							colorString += 2;
						else if(colorFingering[i+2] > 0)
							colorString ++;
						
						if(colorString < 3) colorNumber++;
						
					}
				}
				else //Defined properly
				{
					//Colors
					if(colorFingering[i] > 999)
					{
						// Digits are unpacked from the highest down. For 42, the tens digit gives
						// string index 3 and then the ones digit gives index 1, so the string
						// added last gets the lower colour.
						colorString = (int)(colorFingering[i] * 0.001f) - 1;
						dotsSprite[colorString].color = colors[colorNumber]; colorNumber++;
						colorFingering[i] -= 1000*(colorString+1);
					}
					if(colorFingering[i] > 99)
					{
						colorString = (int)(colorFingering[i] * 0.01f) - 1;
						dotsSprite[colorString].color = colors[colorNumber]; colorNumber++;
						colorFingering[i] -= 100*(colorString+1);
					}
					if(colorFingering[i] > 9)
					{
						colorString = (int)(colorFingering[i] * 0.1f) - 1; 
						dotsSprite[colorString].color = colors[colorNumber]; colorNumber++;
						colorFingering[i] -= 10*(colorString+1);
					}
					if(colorFingering[i] > 0)
					{
						colorString = colorFingering[i] - 1;
						// A dot whose colour index falls past the four finger colours is drawn
						// white.
						if(colorString > -1 && colorNumber > -1 && colorString < 6 && colorNumber < 4)	//For seventh chords
						{
							dotsSprite[colorString].color = colors[colorNumber];
						}
						else	//IndexOutOfRange Exception
						{
							dotsSprite[colorString].color = Color.white;
						}
						colorNumber++;
					}
				}
			}
		}
		
		//Change fret box and bar
		if(chord.fret == 0 || chord.fret == 1)
		{
			// The top bar appears only when the chord starts at fret 0 or 1.
			topBar.SetActive(true);
		}
		else
		{
			topBar.SetActive(false);
		}
		
		barre = chord.barre;
		
		// Must come after barre is set and the dot heights are placed, since it mirrors and
		// stretches those dots.
		ChangeHand();
		//Set fret numbers
		for(int i=0;i < 4;i++)
		{
			// A chord at fret 0 shows fret labels 1 to 4. A chord at fret f > 0 shows f to f+3.
			if(chord.fret == 0)
				fretNumbers[i].text = "" + (chord.fret+i+1);
			else
				fretNumbers[i].text = "" + (chord.fret+i);
		}
	}
	
	private void ChangeHand()
	{
		bool inverted = true;	//Chord is inverted
			
		if(TunerGUI.rightHand)
		{
			// Orientation is read from whether dot 0 lies right or left of dot 2. This is compared
			// with the hand setting to decide whether to mirror.
			if(dotsSprite[0].transform.localPosition.x > dotsSprite[2].transform.localPosition.x)
				inverted = false;
		}
		else
		{
			if(dotsSprite[0].transform.localPosition.x < dotsSprite[2].transform.localPosition.x)
				inverted = false;
			
		}
		
		Vector3 pos;
		int numStrings = 6;
				
		// Undoes the last stretch: moves the barre dot back by half a width to a centred pivot, so
		// that mirroring swaps centre positions.
		if(barre != 0) //If chord is barred
		{	
			//Change item bestPivot and position
			if(dotsSprite[barre].pivot == UIWidget.Pivot.Left)
			{
				dotsSprite[barre].transform.localPosition = new Vector3(dotsSprite[barre].transform.localPosition.x + (int)(defaultWidth * 0.5f), 
					dotsSprite[barre].transform.localPosition.y, dotsSprite[barre].transform.localPosition.z);
			}
			else if(dotsSprite[barre].pivot == UIWidget.Pivot.Right)
			{
				dotsSprite[barre].transform.localPosition = new Vector3(dotsSprite[barre].transform.localPosition.x - (int)(defaultWidth * 0.5f), 
					dotsSprite[barre].transform.localPosition.y, dotsSprite[barre].transform.localPosition.z);
			}
			
			dotsSprite[barre].pivot = UIWidget.Pivot.Center;
			dotsSprite[barre].width = defaultWidth;
		}
		
		if(inverted)	//If the diagram does not match the hand, mirror it
		{
			// Runs for i = 0, 1 and 2, swapping the pairs 0/5, 1/4 and 2/3.
			for(int i=0;i<numStrings*0.5f;i++)
			{
				//Swap top labels
				pos = topLabels[numStrings - 1 - i].transform.localPosition;					//1 - 0
				topLabels[numStrings - 1 - i].transform.localPosition = topLabels[i].transform.localPosition;	//6 -> 1
				topLabels[i].transform.localPosition = pos;										//1 -> 6
				
				//Swap verticals
				pos = verticals[numStrings - 1 - i].transform.localPosition;						//1 - 0
				verticals[numStrings - 1 - i].transform.localPosition = verticals[i].transform.localPosition;	//6 -> 1
				verticals[i].transform.localPosition = pos;											//1 -> 6
				
				//Swap dots but keep heights the same
				pos = dotsSprite[numStrings - 1 - i].transform.localPosition;
				// Only x is swapped for dots, so each dot keeps its own fret height.
				dotsSprite[numStrings - 1 - i].transform.localPosition = new Vector3(dotsSprite[i].transform.localPosition.x, dotsSprite[numStrings - 1 - i].transform.localPosition.y, dotsSprite[numStrings - 1 - i].transform.localPosition.z);
				dotsSprite[i].transform.localPosition = new Vector3(pos.x, dotsSprite[i].transform.localPosition.y, dotsSprite[i].transform.localPosition.z);
			}
		}
		
		//If chord is barred
		if(barre != 0)
		{
			if(TunerGUI.rightHand)
			{
				//Change bottom sprite
				dotsSprite[barre].pivot = UIWidget.Pivot.Left;
				// The barre dot is anchored at its own side and grows to reach string 0's dot. It
				// also spans half a dot beyond each end.
				dotsSprite[barre].width = (int)Mathf.Abs(dotsSprite[barre].transform.localPosition.x - dotsSprite[0].transform.localPosition.x) + defaultWidth;
				dotsSprite[barre].transform.localPosition = new Vector3(dotsSprite[barre].transform.localPosition.x - defaultWidth * 0.5f, 
					dotsSprite[barre].transform.localPosition.y, dotsSprite[barre].transform.localPosition.z);
			}
			else
			{
				//Change bottom sprite
				dotsSprite[barre].pivot = UIWidget.Pivot.Right;
				dotsSprite[barre].width = (int)Mathf.Abs(dotsSprite[barre].transform.localPosition.x - dotsSprite[0].transform.localPosition.x) + defaultWidth;
				dotsSprite[barre].transform.localPosition = new Vector3(dotsSprite[barre].transform.localPosition.x + defaultWidth * 0.5f, 
					dotsSprite[barre].transform.localPosition.y, dotsSprite[barre].transform.localPosition.z);
			}
		}
	}
	
	public void PlayCurrentChord()
	{
		// Plays the chord last given to Present.
		synth.PlayChord(currentChord);
	}
	
	public void Rotate(bool rotate)
	{
		//Reposition Boxes
		if(rotate)
		{
			// Switches which spacer objects are active to fit the rotated or upright layout.
			transform.Find("EmptyL").gameObject.SetActive(false);
			transform.Find("EmptyR").gameObject.SetActive(false);
			transform.Find("EmptyT").gameObject.SetActive(true);
			transform.Find("EmptyB").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("EmptyL").gameObject.SetActive(true);
			transform.Find("EmptyR").gameObject.SetActive(true);
			transform.Find("EmptyT").gameObject.SetActive(false);
			transform.Find("EmptyB").gameObject.SetActive(false);
		}
				
		//Rotate Diagram
		if(rotate)	transform.eulerAngles = new Vector3(0,0,90);
		else		transform.eulerAngles = new Vector3(0,0,0);
		
		//Counterrotate all labels
		for(int i=0;i<6;i++)
			topLabels[i].transform.eulerAngles = Vector3.zero;
		for(int i=0;i<4;i++)
			fretNumbers[i].transform.eulerAngles = Vector3.zero;
	}
}
