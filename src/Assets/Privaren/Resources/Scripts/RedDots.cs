/*
 * Enumerates app sections with explicit codes: Games is -1, Game1–Game7 are 0–6, Tools is 20 and
 * the rest run 23–30.
 */
using UnityEngine;

public enum RedDots
{
    Games = -1,
    Game1 = 0,
    Game2 = 1,
    Game3 = 2,
    Game4 = 3,
    Game5 = 4,
    Game6 = 5,
    Game7 = 6,
    GameYS = 23,
    SkillTest = 24,
    Privaren = 25,
    WCiPad = 26,
    WC = 27,
    GB = 28,
    Tools = 20,
    Metronome = 29,
    Library = 30,

}
