/*
 * Plays guitar notes and chords through a rotating bank of twelve child AudioSources. Each source
 * plays one sample from the linked InstrumentSampleCollection, pitch-shifted to the requested MIDI
 * note. PlayChord and PlayNote turn string and fret numbers into MIDI notes, and PlayMidiNote
 * claims a source and starts it. Update fades out any source that has played past its requested
 * duration. Start must run before any play call, because it builds the source arrays.
 */
using UnityEngine;

public class GuitarSynthesizer : MonoBehaviour
{
    public InstrumentSampleCollection synthesizerSamples;
     
    AudioSource[] stringAudioSources;
    /// <summary>
    /// Seconds each source may play before Update starts fading it, kept parallel to
    /// stringAudioSources by index.
    /// </summary>
    float[] sourceEventDurations;
    
    int latestPlayedSource = 0;
   
    /// <summary>
    /// Open-string MIDI notes indexed by string id: index 0 is the highest-pitched string at 64,
    /// and index 5 the lowest at 40.
    /// </summary>
    int[] openStringMidiNote = new int[] 
    {
    64,
    59,
    55,
    50,
    45,
    40
    };
    
	// Use this for initialization
	void Start () 
    {
        stringAudioSources = new AudioSource[12];
        sourceEventDurations = new float[ stringAudioSources.Length ];
        
        for( int i = 0; i < stringAudioSources.Length; i++ )
        {
            GameObject newGo = new GameObject("Gtr synth audio source " + i);
            newGo.transform.parent = this.transform;
            
            stringAudioSources[i] = newGo.AddComponent<AudioSource>();
            stringAudioSources[i].playOnAwake = false;
            sourceEventDurations[i] = 100f;
        }
        
	}
	
	// Update is called once per frame
	void Update () 
    {
        if( stringAudioSources != null && stringAudioSources.Length > 0 )
        {
            for( int i = 0; i < stringAudioSources.Length; i++ )
            {
                // Past its duration the volume halves every frame; from the 0.5 set in
                // PlayMidiNote it goes 0.25, 0.125, 0.0625, 0.03125, so the source stops on the
                // fourth frame.
                if( stringAudioSources[i].isPlaying && stringAudioSources[i].time > sourceEventDurations[i] )
                {
                    stringAudioSources[i].volume *= 0.5f;
                    
                    if( stringAudioSources[i].volume < 0.05f )
                    {
                        stringAudioSources[i].Stop();
                    }
                }
            }
        }
	}
    
    /// <summary>
    /// Prefers the first idle source other than the one used last; if no such source is idle, it
    /// takes the next source in rotation, wrapping from 11 back to 0.
    /// </summary>
    int GetFreeAudioSourceIndex()
    {
        for( int i = 0; i < stringAudioSources.Length; i++ )
        {
            if( stringAudioSources[i].isPlaying == false && i != latestPlayedSource )
            {
                latestPlayedSource = i;
                return i;
            }
        }
        
        latestPlayedSource = ( latestPlayedSource < stringAudioSources.Length - 1 ) ?
                                latestPlayedSource + 1 : 0;
        
        return latestPlayedSource;
    }
    
    public void PlayMidiNote( int midiNote, float duration = 1f, float delaySeconds = 0f )
    {
        int freeSourceIndex = GetFreeAudioSourceIndex();
        
        float pitchChange = 0f;
        InstrumentSoundSample sampleToPlay = synthesizerSamples.GetSoundSampleForMidiNote( midiNote, out pitchChange);
        
        stringAudioSources[ freeSourceIndex ].clip = sampleToPlay.audioClips[ 0 ];
        stringAudioSources[ freeSourceIndex ].pitch = pitchChange;
        
        sourceEventDurations[ freeSourceIndex ] = duration;
        
        stringAudioSources[ freeSourceIndex ].volume = 0.5f;
        
        stringAudioSources[ freeSourceIndex ].PlayDelayed( delaySeconds );
    }
    
    int GetMidiNoteNumberForFret( int stringId, int fret )
    {
        return openStringMidiNote[ stringId ] + fret;
    }
    
    public void PlayChord( Diagrams.Chords chord )
    {
        if( chord.strings != null )
        {
            // Walks from index 5 down to 0 so notes start from the lowest string; a value of -1
            // leaves that string silent.
            for( int s = 5; s >= 0; s-- )
            {
                if( chord.strings[ s ] != -1 )
                {
                    // A nonzero chord.fret shifts diagram frets so that diagram fret 1 lands on
                    // chord.fret: with chord.fret 5, a diagram fret 2 plays fret 6.
                    if( chord.fret == 0 )
                        PlayMidiNote(  GetMidiNoteNumberForFret( s, chord.strings[ s ] ), 0.75f, 0f );
                    else
                        PlayMidiNote(  GetMidiNoteNumberForFret( s, chord.strings[ s ] + chord.fret - 1 ), 0.75f, 0f );
                }
            }
        }
    }
    
    public void PlayNote( int strin, int fret, int startingFret )
    {
        if( startingFret == 0 )
            PlayMidiNote(  GetMidiNoteNumberForFret( strin, fret ), 0.75f, 0f );
        else
            PlayMidiNote(  GetMidiNoteNumberForFret( strin, fret + startingFret - 1 ), 0.75f, 0f );
    }
}
