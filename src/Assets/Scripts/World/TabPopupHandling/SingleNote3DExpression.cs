/*
 * Shows a guitar-technique marker on a note: a text label plus an arc sprite whose length and tilt
 * follow the arc width and a direction. ShowExpression picks hammer-on, pull-off, slide or bend
 * from an EffectsOnNote, each path setting the sprite, label, arcScale and direction. Every width
 * or direction change re-runs UpdateArcSizeAndTilt. The object is deactivated when no effect
 * applies.
 */
using UnityEngine;
using PhoneGuitarTab.Tablature.GuitarPro;

public class SingleNote3DExpression : MonoBehaviour
{
	public TextMesh expressiveLabel;
	public SpriteRenderer labelBg;
	public SpriteRenderer arcRenderer;
	public Sprite hammerOnPullOffArcSprite;
	public Sprite slideArcSprite;
	
	private int arcDirection;
	private float arcScale = 1.6f;
	private bool upsideDownSprite;
	
	private float setArcWidth = 1f;
	
	public void SetLabelBgColor(Color color)
	{
		labelBg.color = color;
	}
	
	public void SetLabelText(string text)
	{
		expressiveLabel.text = text;
	}
	
	public void SetArcWidth(float arcWidth)
	{
		setArcWidth = arcWidth;
		UpdateArcSizeAndTilt();
	}
	
	public void ShowExpression(EffectsOnNote effects, int fretDifferenceToNextNote)
	{
		if(effects == null)
		{
			gameObject.SetActive(false);
			return;
		}
		
		bool showing = false;
		
		// With no fret change, neither hammer-on nor pull-off is shown.
		if(effects.HammerOnPullOff)
		{
			if(fretDifferenceToNextNote > 0)
			{
				ShowHammerOn();
				showing = true;
			}
			else if(fretDifferenceToNextNote < 0)
			{
				ShowPullOff();
				showing = true;
			}
		}
		
		if(effects.Slide == Slide.LegatoSlide || effects.Slide == Slide.ShiftSlide)
		{
			ShowSlide();
			// The fret difference is clamped to ±1 when the tilt is computed, so a jump of 5 tilts
			// the same as 1.
			SetArcDirection(fretDifferenceToNextNote);
			showing = true;
		}
		
		if(effects.Slide == Slide.OutDownward || effects.Slide == Slide.OutUpward)
		{
			ShowSlide();
			int arcDir = Slide.OutUpward == effects.Slide ? 1 : -1;
			SetArcDirection(arcDir);
			showing = true;
		}
		
		// Checked last, so a bend overrides any sprite, label or direction set above.
		if(effects.Bend != null)
		{
			//clone of slur for bends
			arcRenderer.sprite = hammerOnPullOffArcSprite;
			upsideDownSprite = true;
			int bendDir = 0;
			switch(effects.Bend.Type)
			{
			case BendType.PrebendRelease:
				bendDir = -1;
				break;
			default:
				bendDir = 1;
				break;
			}
			arcScale = 1f;
			// A later SetArcWidth, such as from the block's SetNoteWidth, replaces this width.
			setArcWidth = 1f; //bends always go by 1...
			SetArcDirection(bendDir);
			string bendLabel = BendValueToLabel(effects.Bend.Value);
			SetLabelText(bendLabel);
			showing = true;
		}
		
		gameObject.SetActive(showing);
	}
	
	/// <summary>
	/// Rounds bendValue × 0.04 to quarter tones, then writes whole tones and a fraction: 50 gives
	/// "½", 100 gives "1" and 150 gives "1½". Zero or negative values give an empty label.
	/// </summary>
	public static string BendValueToLabel(int bendValue)
	{
		int quarterTones = Mathf.RoundToInt(bendValue * 0.04f);
		int whole = quarterTones / 4;
		string label = string.Empty;
		if(whole > 0)
		{
			label = whole.ToString();
		}
		
		int quarters = quarterTones % 4;
		
		switch(quarters)
		{
		case 1:
			label += "¼";
			break;
		case 2:
			label += "½";
			break;
		case 3:
			label += "¾";
			break;
		}
		
		return label;
	}
	
	private void ShowSlide()
	{
		SetLabelText("SL");
		arcRenderer.sprite = slideArcSprite;
		upsideDownSprite = false;
		
		arcScale = 1.55f;
	}
	
	private void UpdateArcSizeAndTilt()
	{	
		// Non-positive widths hide the arc instead of building a zero or mirrored shape.
		if(setArcWidth <= 0f)
		{
			arcRenderer.enabled = false;
			return;
		}
		
		float arcDropoff = 0.5f * Mathf.Clamp((float)arcDirection, -1, 1);
		
		// The arc spans width × drop; width 1 with direction 1 gives a length of about 1.118 and a
		// tilt of about 26.6°.
		float arcHypotenuse = Mathf.Sqrt(setArcWidth * setArcWidth + arcDropoff * arcDropoff);
		float arcTilt = Mathf.Asin(arcDropoff / arcHypotenuse) * Mathf.Rad2Deg;
		
		if(upsideDownSprite)
		{
			// Rotating by 180° turns the bend's reused slur sprite over.
			arcTilt += 180f;
		}
		
		Transform arcTransform = arcRenderer.GetComponent<Transform>();
		arcTransform.localEulerAngles = new Vector3(0f, 0f, arcTilt);
		GameObjectUtility.SetTransformLocalScaleX(arcHypotenuse * arcScale, arcTransform);
		
		arcRenderer.enabled = true;
	}
	
	private void SetArcDirection(int direction)
	{
		arcDirection = direction;
		UpdateArcSizeAndTilt();
	}
	
	private void ShowHammerOn()
	{
		SetLabelText("H");
		arcRenderer.sprite = hammerOnPullOffArcSprite;
		upsideDownSprite = false;
		
		arcScale = 1.6f;
		SetArcDirection(0);
	}
	
	private void ShowPullOff()
	{
		SetLabelText("P");
		arcRenderer.sprite = hammerOnPullOffArcSprite;
		upsideDownSprite = false;
		
		arcScale = 1.6f;
		SetArcDirection(0);
	}
	
}
