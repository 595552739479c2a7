/*
 * Shows which of two guitar types is selected by making one sprite white and the other fully
 * transparent, and passes the choice to the tuner as 1 for acoustic and 0 for electric.
 */
using UnityEngine;

public class HeadstockWindow : MonoBehaviour
{
    public TunerGUI tuner;
    
    public UISprite acousticSprite;
    public UISprite electricSprite;
    
    public void SetGuitar()
    {
        if(tuner.tuningsAndInstruments.acousticGuitar)
        {
            AcousticPressed();   
        }
        else
        {
            ElectricPressed();    
        }
    }
    
    public void AcousticPressed()
    {
        acousticSprite.color = Color.white;
        electricSprite.color = new Color(0,0,0,0);  
        tuner.OnChangeGuitar(1);  
    }
    
    public void ElectricPressed()
    {
        acousticSprite.color = new Color(0,0,0,0);  
        electricSprite.color = Color.white;
        tuner.OnChangeGuitar(0);  
    }
}
