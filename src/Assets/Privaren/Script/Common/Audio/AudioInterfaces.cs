/// <summary>
/// Interface that defines things a NotesTrack Synthesizer must provide.
/// This is to allow the tablature notes tracks to communicate with the synthesizer efficiently and in a generic fashioin.
/// </summary>
public interface INotesTrackSynthesizer
{
    float GetTrackVolume();
    void SetTrackVolume( float volume );
    void SetCurrentPlaybackPositionSeconds( double timeSeconds );
    bool GetDoPlay();
    void SetDoPlay( bool doPlay );
}

public interface IMidiNotePlayer
{
    int PlayMidiNote( float midiNote, float timeToEvent, float duration, float eventGain );
}
