using UnityEngine;

// Game 2: the chord is only heard; its name is picked on the answer buttons.
public class Diagram2nd : MonoBehaviour, Diagrams.Diagram
{
    public Diagrams diagrams;
    public GameObject wave;

    private Diagrams.Chords current;

    public void Reset()
    {
        wave.SetActive(false);
    }

    public void Present(Diagrams.Chords chord, int index)
    {
        current = chord;
        diagrams.PlayChord(chord, 0.2f);
    }

    public void Shake()
    {
        animation.Play("Shake");
    }

    public void ChangeDiagram()
    {
        diagrams.PlayChord(current, 0f);
    }

    public void ShowWave()
    {
        wave.SetActive(true);
        animation.Play("Wave");
    }
}
