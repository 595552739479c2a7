// The "type" number of a track event in the exercise .ini files.
public enum EventType
{
    unknown = 0,
    chord = 1,
    arpeggio = 2,
    tempoChange = 3,
    beatChange = 4,
    meta = 5,
    text = 6
}
