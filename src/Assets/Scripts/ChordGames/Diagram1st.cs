using UnityEngine;

// Game 1: the chord's diagram is shown; its name is picked on the answer buttons.
public class Diagram1st : MonoBehaviour, Diagrams.Diagram
{
    public ChordBoard board;

    private Diagrams.Chords current;

    public void Reset()
    {
        board.gameObject.SetActive(false);
    }

    public void Present(Diagrams.Chords chord, int index)
    {
        current = chord;
        board.gameObject.SetActive(true);
        board.Present(chord);
    }

    public void Shake()
    {
        animation.Play("Shake");
    }

    public void ChangeDiagram()
    {
        board.Present(current);
    }

    public void ExplodeDots()
    {
        animation.Play("ExplodeDots");
    }
}
