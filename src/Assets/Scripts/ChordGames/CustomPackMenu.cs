using System.Collections.Generic;
using UnityEngine;

// The custom chord game: up to six chords picked from unlocked packs, a game type, then the game.
public class CustomPackMenu : MonoBehaviour
{
    public Games games;
    public Diagrams diagrams;
    public PacksMenu packsMenu;
    public int amountOfChoosedChords;

    private readonly List<Diagrams.Chords> chosen = new List<Diagrams.Chords>();

    void OnEnable()
    {
        chosen.Clear();
    }

    public bool CheckPacks(int pack)
    {
        return !packsMenu.isLocked(pack);
    }

    // chord is 1-based within its pack.
    public void ChordPressed(bool on, int chord, int pack)
    {
        Diagrams.Chords c = diagrams.GetChord(pack, chord);
        amountOfChoosedChords += on ? 1 : -1;
        if (on)
        {
            chosen.Add(c);
        }
        else
        {
            chosen.RemoveAll(x => x.name == c.name);
        }
    }

    public void ShowUnlock()
    {
        packsMenu.OpenStore();
    }

    public void OnChangeGame(int gameType)
    {
        Games.gameType = gameType;
    }

    public void SaveAndStart()
    {
        if (chosen.Count < 2)
        {
            return;
        }
        games.StartLevel(new List<Diagrams.Chords>(chosen));
    }
}
