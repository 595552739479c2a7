/*
 * Game 3's round: the name of the new chord is shown with a diagram that is either its own or the
 * previous round's chord's, and Yes or No is scored against which one is shown.
 */
using UnityEngine;

// Game 3: a name and a diagram; the player says whether the diagram is that chord (Yes / No buttons).
public class Diagram3rd : MonoBehaviour, Diagrams.Diagram
{
    public Diagrams diagrams;
    public UILabel chordName;
    public ChordBoard board;

    private Diagrams.Chords previous;
    private bool showsRight;
    private System.Random random = new System.Random();

    public void Reset()
    {
        // With no previous name, the next Present always shows the right diagram.
        previous.name = null;
    }

    public void Present(Diagrams.Chords chord, int index)
    {
        chordName.text = chord.name;
        // A wrong diagram is possible only when a different previous chord exists, and then it
        // shows with a one-in-two chance.
        showsRight = previous.name == null || previous.name == chord.name || random.Next(2) == 0;
        board.Present(showsRight ? chord : previous);
        previous = chord;
    }

    public void Shake()
    {
        animation.Play("Shake");
    }

    public void ChangeDiagram()
    {
        // previous already holds the current chord after Present, so this shows the right diagram.
        board.Present(previous);
        showsRight = true;
    }

    public void Yes() { Answer(true); }

    public void No() { Answer(false); }

    private void Answer(bool same)
    {
        if (same == showsRight)
        {
            diagrams.CorrectAnswer();
        }
        else
        {
            diagrams.WrongAnswer();
        }
    }
}
