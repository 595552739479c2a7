using UnityEngine;

// The chord games' menu: the game type, then a pack (level); packs beyond the free ones follow the shop's flags.
public class PacksMenu : MonoBehaviour
{
    public Games games;

    void Start()
    {
        games.SetPackScript(this);
        Games.inPacksMenu = true;
    }

    // Packs 0-5 are free; 6 open chords, 7 power chords, 8 seventh chords.
    public bool isLocked(int pack)
    {
        switch (pack)
        {
            case 6: return !SaveShop.openChordsOpen;
            case 7: return !SaveShop.powerChordsOpen;
            case 8: return !SaveShop.seventhChordsOpen;
            case 9: return !SaveShop.aShapeChordsOpen;
            case 10: return !SaveShop.eShapeChordsOpen;
            default: return false;
        }
    }

    public void OpenStore()
    {
        SingletonBehaviour<GUIChooser>.Instance.OpenShopTab(1);
    }

    // A game button, named by its game type 1-6.
    public void GamePressed(GameObject button)
    {
        Games.gameType = int.Parse(button.name);
        HotSpotChecker.Recalculate((RedDots)(Games.gameType - 1));
    }

    // A level button, named by its level 0-11.
    public void LevelPressed(GameObject button)
    {
        int level = int.Parse(button.name);
        Games.packNumber = level < 6 ? level : 6 + (level - 6) / 2;
        games.StartLevel(level);
    }
}
