using UnityEngine;

// The screen that teaches a new chord: its name and diagram; a tap goes on with the game.
public class PresentWindow : MonoBehaviour
{
    public Diagrams diagrams;
    public UILabel title;
    public ChordBoard board;

    public void Present(Diagrams.Chords chord)
    {
        title.text = chord.name;
        board.Present(chord);
    }

    void OnClick()
    {
        diagrams.PresentScreenClicked();
    }
}
