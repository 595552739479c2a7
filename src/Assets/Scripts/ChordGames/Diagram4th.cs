/*
 * Game 4's round shows the chord's name and, if a board is set, its diagram, and passes Correct
 * and Wrong on to the shared Diagrams scoring.
 */
using UnityEngine;

// Game 4: the chord's diagram is shown and the player plays it; GuitarSignalProcessor listens.
public class Diagram4th : MonoBehaviour, Diagrams.Diagram, Diagrams.GuitarSignal
{
    public Diagrams diagrams;
    public ChordBoard board;
    public UILabel chordName;

    public Diagrams.Chords presentChord { get; set; }

    public void Reset()
    {
        chordName.text = string.Empty;
    }

    public void Present(Diagrams.Chords chord, int index)
    {
        presentChord = chord;
        chordName.text = chord.name;
        // With no board only the name is shown, and HighLightString does nothing.
        if (board != null)
        {
            board.Present(chord);
        }
    }

    public void Shake()
    {
        animation.Play("Shake");
    }

    public void ChangeDiagram()
    {
        // Redraws the stored chord; the index argument is not used by Present.
        Present(presentChord, 0);
    }

    public void Correct()
    {
        diagrams.CorrectAnswer();
    }

    public void Wrong()
    {
        diagrams.WrongAnswer();
    }

    public void HighLightString(int str, Color color)
    {
        if (board != null)
        {
            // str must be a valid index into the board's verticals, or this throws.
            board.verticals[str].color = color;
        }
    }
}
