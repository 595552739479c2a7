/*
 * Shows chord names on five labels that rotate like a wheel. Each correct answer reports to the
 * shared diagrams object, advances the step and plays a shift animation on every label's parent.
 * Chords wait in a queue list. The label for the current step is refilled with the fifth queued
 * chord, and the first queued chord becomes the chord being listened for.
 */
using UnityEngine;

public class Diagram6th : MonoBehaviour, Diagrams.Diagram, Diagrams.GuitarSignal
{
    public Diagrams diagrams;
    public UILabel[] chordName;
    
    public Diagrams.Chords presentChord { get; set; }
    public System.Collections.Generic.List<Diagrams.Chords> chordList;
    
    /// <summary>
    /// The animation at position count plays on the label at step+count, wrapping past 4.
    /// </summary>
    string[] animationNames = { "ZeroToMinusOne", "OneToZero", "TwoToOne", "ThreeToTwo", "FourToThree" };

    /// <summary>
    /// -1 means no correct answer since Reset, so ChangeDiagram uses label 4.
    /// </summary>
    int step = -1;
    
    void Awake()
    {
        chordList = new System.Collections.Generic.List<Diagrams.Chords>();
    }

    void Update()
    {
        if(Input.GetKeyUp(KeyCode.C))
        {
            Correct();
        }
    }
    
    public void AddChord(Diagrams.Chords chord)
    {
        chordList.Add(chord);
    }
    
    public void RemoveChord()
    {
        chordList.RemoveAt(0);
    }
    
    public void Correct()
    {
        step++;
        if(step > 4)
        {
            step = 0;
        }
        diagrams.CorrectAnswer();
        int count = 0;
        // Example: with step 3, indices run 3,4,0,1,2 and get animations 0 to 4 in turn.
        for(int i=step; i<=step+4; i++)
        {
            int index = i;
            if(index> 4)
            {
                index = index - 5;
            }
            chordName[index].gameObject.transform.parent.animation.Play(animationNames[count]);
            count++;
        }
    }
    
    public void Reset()
    {
        step = -1;
        if(chordList != null && chordList.Count > 0)
        {
            for(int i=0; i<chordList.Count; i++)
            {
                chordName[i].text = chordList[i].name;
            }
        }
    }
    
    public void Present(Diagrams.Chords chord, int index)
    {
        ChangeDiagram();
    }
    
    public void ChangeDiagram()
    {
        int index = step;
        if(index < 0)
        {
            index = 4;
        }
        // This needs at least five queued chords.
        chordName[index].text = chordList[4].name;
        ListenChord(chordList[0]);
    }
    
    private void ListenChord(Diagrams.Chords chord)
    {
        presentChord = chord;
    }

    public void Shake()
    {
    }

    public void Wrong()
    {
        diagrams.WrongAnswer();
    }

    public void HighLightString(int str, Color color)
    {
    }
    
}
