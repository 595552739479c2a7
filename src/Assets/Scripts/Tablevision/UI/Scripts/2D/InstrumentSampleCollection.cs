/*
 * Maps a requested MIDI note to the closest recorded sample and to the playback pitch ratio that
 * shifts that sample onto the note.
 */
using UnityEngine;
using System;

[Serializable]
public class InstrumentSoundSample
{
    public AudioClip[] audioClips;
    public int midiNote;
    public float volume;
    
    public InstrumentSoundSample() { }
}

public class InstrumentSampleCollection : MonoBehaviour
{
    public InstrumentSoundSample[] soundSamples;
    
    public float SampleCollectionVolume = 1;
	
    public InstrumentSoundSample GetSoundSampleForMidiNote( int midiNoteNumber, out float pitchChange )
    {
        pitchChange = 0;
        
        if( soundSamples == null || soundSamples.Length < 1 )
        {
            return null;
        }
        
        int minDiff = 256;
        int closestNoteId = -1;
        
        
        for( int i = 0; i < soundSamples.Length; i++ )
        {
            // The strict comparison keeps the earliest sample when two are equally close.
            int diff = Mathf.Abs( midiNoteNumber - soundSamples[i].midiNote );
            
            if( diff < minDiff )
            {
                closestNoteId = i;
                minDiff = diff;    
            }
        }
        
        // A negative difference means the sample sits above the note, so the resulting ratio is
        // below 1.
        int semitoneDifference = midiNoteNumber - soundSamples[closestNoteId].midiNote;
        pitchChange = GetPitchChangeForSemitoneDifference( semitoneDifference );
        
        return soundSamples[closestNoteId];
    }
    
    /// <summary>
    /// Equal-tempered ratio 2^(n/12): +12 semitones gives 2.0, -12 gives 0.5, and +1 about 1.0595.
    /// </summary>
    public float GetPitchChangeForSemitoneDifference( int semitoneDifference )
    {
        // http://en.wikipedia.org/wiki/Twelfth_root_of_two
        return Mathf.Pow( 2.0f, (float) semitoneDifference * (1.0f / 12.0f) );
    }
}
