/*
 * Shows which naming convention is selected by making one convention sprite opaque white and the
 * rest fully transparent, and passes the chosen index to the GUIChooser singleton. SetConvention
 * mirrors the current GUIChooser.conventionLanguage on screen, while each Pressed handler applies
 * a direct pick and then tells the tuner. The Pressed handlers use the chooser cached by
 * SetConvention, so SetConvention must run first.
 */
using UnityEngine;

public class ConventionWindow : MonoBehaviour {
	public TunerGUI tuner;
	private GUIChooser chooser;
	public UISprite[] conventions;
	
	/// <summary>
	/// Maps each convention to a fixed index from 0 (English) to 8 (JapaneseRomanji); German, for
	/// example, selects index 2. A value outside these cases leaves every sprite hidden and the
	/// chooser untouched.
	/// </summary>
	public void SetConvention(){
		chooser = SingletonBehaviour<GUIChooser>.Instance;
		Disable();
		switch (GUIChooser.conventionLanguage){
		case Drasaren.WelEvaluator.Tuner.Convention.English:
			chooser.OnSliderChangeConvention(0);
			Enable(0);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.French:
			chooser.OnSliderChangeConvention(1);
			Enable(1);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.German:
			chooser.OnSliderChangeConvention(2);
			Enable(2);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.NeoLatin:
			chooser.OnSliderChangeConvention(3);
			Enable(3);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.Russian:
			chooser.OnSliderChangeConvention(4);
			Enable(4);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.Korean:
			chooser.OnSliderChangeConvention(5);
			Enable(5);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.KoreanRomanji:
			chooser.OnSliderChangeConvention(6);
			Enable(6);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.Japanese:
			chooser.OnSliderChangeConvention(7);
			Enable(7);
			break;
		case Drasaren.WelEvaluator.Tuner.Convention.JapaneseRomanji:
			chooser.OnSliderChangeConvention(8);
			Enable(8);
			break;
		}
	}
	
	/// <summary>
	/// Alpha 0 hides each sprite, so exactly one shows after the following Enable.
	/// </summary>
	private void Disable(){
		for (int i=0;i<conventions.Length;i++){
			conventions[i].color = new Color(0,0,0,0);
		}
	}
	
	/// <summary>
	/// The index must lie within conventions, so the array needs at least nine entries.
	/// </summary>
	private void Enable(int index){
		conventions[index].color = Color.white;
	}
	
	/// <summary>
	/// Each handler repeats this order: visuals, chooser, then tuner notification.
	/// </summary>
	public void Pressed1(){
		Disable();
		Enable(0);
		chooser.OnSliderChangeConvention(0);
		tuner.OnConventionChange();
	}
	public void Pressed2(){
		Disable();
		Enable(1);
		chooser.OnSliderChangeConvention(1);
		tuner.OnConventionChange();
	}
	public void Pressed3(){
		Disable();
		Enable(2);
		chooser.OnSliderChangeConvention(2);
		tuner.OnConventionChange();
	}
	public void Pressed4(){
		Disable();
		Enable(3);
		chooser.OnSliderChangeConvention(3);
		tuner.OnConventionChange();
	}
	public void Pressed5(){
		Disable();
		Enable(4);
		chooser.OnSliderChangeConvention(4);
		tuner.OnConventionChange();
	}
	public void Pressed6(){
		Disable();
		Enable(5);
		chooser.OnSliderChangeConvention(5);
		tuner.OnConventionChange();
	}
	public void Pressed7(){
		Disable();
		Enable(6);
		chooser.OnSliderChangeConvention(6);
		tuner.OnConventionChange();
	}
	public void Pressed8(){
		Disable();
		Enable(7);
		chooser.OnSliderChangeConvention(7);
		tuner.OnConventionChange();
	}
	public void Pressed9(){
		Disable();
		Enable(8);
		chooser.OnSliderChangeConvention(8);
		tuner.OnConventionChange();
	}
}
