using UnityEngine;

public class Diagram6th : MonoBehaviour
{
    public Diagrams diagrams;
    public UILabel[] chordName;
    
    private Diagrams.Chords presentChord;
    System.Collections.Generic.List<Diagrams.Chords> chordList;
    
    string[] animationNames = { "ZeroToMinusOne", "OneToZero", "TwoToOne", "ThreeToTwo", "FourToThree" };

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
    
    private void Correct()
    {
        step++;
        if(step > 4)
        {
            step = 0;
        }
        diagrams.CorrectAnswer();
        int count = 0;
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
        if(chordList != null && chordList.Count > 0)
        {
            for(int i=0; i<chordList.Count; i++)
            {
                chordName[i].text = chordList[i].name;
            }
        }
    }
    
    public void Present()
    {
        ChangeDiagram();
    }
    
    public void ChangeDiagram()
    {
        int index = step-1;
        if(index < 0)
        {
            index = 4;
        }
        chordName[index].text = chordList[4].name;
        ListenChord(chordList[index]);
    }
    
    private void ListenChord(Diagrams.Chords chord)
    {
    }
    
}
