/*
 * Shows a red-dot badge counting menu items the player has not opened yet, keeping each item's
 * opened flag as 0 or 1 in PlayerPrefs. FirstTime loads every flag into shared static fields. It
 * has to run before any instance starts, because every count reads those arrays. Recalculate
 * raises a static event when an item is opened, and every enabled instance stores that item's flag
 * and recounts its own badge. A count above zero goes into the label; otherwise the label's parent
 * object is deactivated.
 */
using System;
using UnityEngine;

public class HotSpotChecker : MonoBehaviour {
    /// <summary>
    /// Number of game slots; Converter maps the eight game values to indices 0 through 7, so
    /// gameRedDots always has exactly this length.
    /// </summary>
    private const int max = 8;

    /// <summary>
    /// Selects what the badge counts: Games and Tools sum a group, while the other values show one
    /// item as 1 or hide it.
    /// </summary>
    public RedDots id = RedDots.Games;

    public UILabel hotSpotText;

    /// <summary>
    /// Static so every badge instance shares one set of flags; 1 means opened, 0 means still new.
    /// </summary>
    private static int[] gameRedDots;
    private static int[] toolsRedDots;
    private static int privarenRedDots;
    private static int skillTestRedDots;

    public static event Action<RedDots> hotSpotsRecalculate;

    /// <summary>
    /// Game values get indices 0 to 7 (Game6 is 7, GameYS is 6). Privaren, SkillTest, Metronome and
    /// Library get numbers at or above max, so they never index the game array. Groups get
    /// negatives and anything else gets -100.
    /// </summary>
    public static int Converter(RedDots dotsEnum)
    {
        switch (dotsEnum)
        {
            case RedDots.Game1:
                return 0;
            case RedDots.Game2:
                return 1;
            case RedDots.Game3:
                return 2;
            case RedDots.Game4:
                return 3;
            case RedDots.Game5:
                return 4;
            case RedDots.Game7:
                return 5;

 	        case RedDots.Game6:
                return 7;
            case RedDots.GameYS:
                return 6;
            
            case RedDots.Privaren:
                return 20;
            case RedDots.SkillTest:
                return 25;

            case RedDots.Metronome:
                return 10;
            case RedDots.Library:
                return 15;

            case RedDots.Games:
                return -1;
            case RedDots.Tools:
                return -2;
            default:
                return -100;
       }
    }


    /// <summary>
    /// Each key defaults to 0 when it was never stored; calling again replaces the arrays with
    /// fresh values read from PlayerPrefs.
    /// </summary>
    public static void FirstTime()
    {
        gameRedDots = new int[max];

        gameRedDots[Converter(RedDots.Game1)] = PlayerPrefs.GetInt("Game1Click", 0);
        gameRedDots[Converter(RedDots.Game2)] = PlayerPrefs.GetInt("Game2Click", 0);
        gameRedDots[Converter(RedDots.Game3)] = PlayerPrefs.GetInt("Game3Click", 0);
        gameRedDots[Converter(RedDots.Game4)] = PlayerPrefs.GetInt("Game4Click", 0);
        gameRedDots[Converter(RedDots.Game5)] = PlayerPrefs.GetInt("Game5Click", 0);
        gameRedDots[Converter(RedDots.Game6)] = PlayerPrefs.GetInt("Game6Click", 0);
        gameRedDots[Converter(RedDots.Game7)] = PlayerPrefs.GetInt("Game7Click", 0);

        gameRedDots[Converter(RedDots.GameYS)] = PlayerPrefs.GetInt("GameYSClick", 0);

        privarenRedDots = PlayerPrefs.GetInt("PrivarenClick", 0);
        skillTestRedDots = PlayerPrefs.GetInt("SkillTestClick", 0);

        toolsRedDots = new int[2];
        toolsRedDots[0] = PlayerPrefs.GetInt("ToolsMetronome", 0);
        toolsRedDots[1] = PlayerPrefs.GetInt("ToolsLibrary", 0);
    }

    protected void Start()
    {       
        ChangeNumber();
    }

    public static void Recalculate(RedDots hotspot)
    {
        if (hotSpotsRecalculate != null) { hotSpotsRecalculate(hotspot); }
    }

    private void RecalculateEvent(RedDots hotspot)
    {
       // Of Converter's results, only the default -100 passes the <= -10 test, so unknown values
       // and the two group ids just recount without storing anything.
       if(hotspot == RedDots.Games || hotspot == RedDots.Tools || Converter(hotspot) <= -10)
       {
           ChangeNumber();
       }
       else if(hotspot == RedDots.Privaren)
       {
           // The key is written only while the cached flag is still 0; later events for the same
           // item only recount.
           if (privarenRedDots == 0) { PlayerPrefs.SetInt("PrivarenClick", 1); privarenRedDots = 1; }
           ChangeNumber();
       }
       else if(hotspot == RedDots.SkillTest)
       {
           if (skillTestRedDots == 0) { PlayerPrefs.SetInt("SkillTestClick", 1); skillTestRedDots = 1; }
           ChangeNumber();
       }
       else if (hotspot == RedDots.Metronome)
       {
           if (toolsRedDots[0] == 0) { PlayerPrefs.SetInt("ToolsMetronome", 1); toolsRedDots[0] = 1; }
           ChangeNumber();
       }
       else if (hotspot == RedDots.Library)
       {
           if (toolsRedDots[1] == 0) { PlayerPrefs.SetInt("ToolsLibrary", 1); toolsRedDots[1] = 1; }
           ChangeNumber();
       }
       else if (Converter(hotspot) < gameRedDots.Length)
       {
           // Unlike the single items above, game keys are written on every event, even when the
           // flag is already 1.
           switch (hotspot)
           {
               case RedDots.Game1:
                   PlayerPrefs.SetInt("Game1Click", 1);
                   break;
               case RedDots.Game2:
                   PlayerPrefs.SetInt("Game2Click", 1);
                   break;
               case RedDots.Game3:
                   PlayerPrefs.SetInt("Game3Click", 1);
                   break;
               case RedDots.Game4:
                   PlayerPrefs.SetInt("Game4Click", 1);
                   break;
               case RedDots.Game5:
                   PlayerPrefs.SetInt("Game5Click", 1);
                   break;
               case RedDots.Game6:
                   PlayerPrefs.SetInt("Game6Click", 1);
                   break;
               case RedDots.Game7:
                   PlayerPrefs.SetInt("Game7Click", 1);
                   break;
               case RedDots.GameYS:
                   PlayerPrefs.SetInt("GameYSClick", 1);
                   break;
           }
           gameRedDots[Converter(hotspot)] = 1;
           ChangeNumber();
       }
       else
       {
           ChangeNumber();
       }
    }

    private void ChangeNumber()
    {
        int number = 0;
        if(id == RedDots.Games)
        {
            int temp = 0;
            // Example: with three games opened the sum is 3, so the badge shows 8 - 3 = 5.
            for(int i = 0; i < max; i++)
            {
                temp += gameRedDots[i];
            }
            number = max - temp;
        }
        else if(id == RedDots.Tools)
        {
            int temp = 0;
            for(int i = 0; i < 2; i++)
            {
                temp += toolsRedDots[i];
            }
            number = 2 - temp;
        }
        else if(id == RedDots.Metronome)
        {
            number = 1 - toolsRedDots[0];
        }
        else if(id == RedDots.Library)
        {
            number = 1 - toolsRedDots[1];
        }
        else if(id == RedDots.SkillTest)
        {
            number = 1 - skillTestRedDots;
        }
        else if(id == RedDots.Privaren)
        {
            number = 1 - privarenRedDots;
        }
        else if(Converter(id) <= -10)
        {
            number = 0;
        }
        else if(Converter(id) < max)
        {
            number = 1 - gameRedDots[Converter(id)];
        }
        else
        {
            number = 0;
        }

        // Once the count reaches zero, the badge's parent object is switched off, and nothing in
        // this class switches it back on.
        if (number > 0)
        {
            hotSpotText.text = string.Empty + number;
        }
        else
        {
            hotSpotText.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pairing this with the removal in OnDisable means only active badges receive events; OnEnable
    /// runs before Start, so subscription precedes the first count.
    /// </summary>
    void OnEnable()
    {
        hotSpotsRecalculate += RecalculateEvent;
    }

    void OnDisable()
    {
        hotSpotsRecalculate -= RecalculateEvent;
    }
}
