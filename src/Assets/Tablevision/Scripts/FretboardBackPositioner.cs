/*
 * Keeps this object's local z at 0.525 times the current strings span width, recomputing it
 * whenever the linked string set reports a spacing change; the handler is attached in Awake and
 * detached in OnDestroy.
 */
using UnityEngine;

public class FretboardBackPositioner : MonoBehaviour 
{
    public GtrStringObjects fretboardStrings;
    
	// Use this for initialization
	void Awake () 
    {
        if( fretboardStrings != null )    
            fretboardStrings.OnStringSpacingChanged += HandleOnStringSpacingChanged;
	}
    
    void OnDestroy()
    {
        if( fretboardStrings != null )  
            fretboardStrings.OnStringSpacingChanged -= HandleOnStringSpacingChanged;
    }
    
    void HandleOnStringSpacingChanged()
    {
        GameObject gameObjectRef = this.gameObject;
        
        GameObjectUtility.SetTransformLocalPositionZ( 0.525f * fretboardStrings.GetStringsSpanWidth(), gameObjectRef.GetComponent<Transform>() ); 
    }
}
