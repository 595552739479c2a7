/*
 * Lists A/B-test text keys whose implicit values follow declaration order, 0 to 18, so reordering
 * them renumbers them; it also declares a struct of four uint fields.
 */
using UnityEngine;
using SimpleJSON;


public enum ABText
{
    GUITAR_TUNED_TEXT,
    GUITAR_TUNED_LINK,
    PRIVAREN_BUTTON_1,
    PRIVAREN_BUTTON_2,
    PRIVAREN_HEADLINE,
    PRIVAREN_BENEFIT_1,
    PRIVAREN_BENEFIT_2,
    PRIVAREN_BENEFIT_3,
    PRIVAREN_PERSUASIVE,
    PRIVAREN_FEATURED,
    SONGS_TEXT,
    PRIVAREN_TAB,
    FEATURED,
    TUNING,
    OPEN_TAB,
    INTRO,
    MADE_BY,
    SES,
    STES,
}

internal struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
