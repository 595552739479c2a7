/*
 * Works out the shop's unlock flags from what PlayerPrefs holds and keeps them in static fields
 * that other screens read directly. tm, run on Awake, asks Bought about each product by its row in
 * the table. A pro purchase opens the custom and chord sets, the custom set opens every
 * instrument, and the all-chords product opens every chord shape. Bought needs the key's int to be
 * 1 and, in the protected build, its token to decode to the product's code. tm has to be run again
 * for a change in PlayerPrefs to show in the flags.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

// The unlock flags of the shop, loaded from the PlayerPrefs keys ShopWindow writes. In the protected build a
// flag counts only when its anti-tamper token (written beside the key by ShopWindow) decodes to its code.
public class SaveShop : MonoBehaviour
{
    /// <summary>
    /// Some flags share one product: ukulele with cavaquinho, both basses and both banjos.
    /// </summary>
    public static bool proVersion, guitarCustomOpen, bundle1Open, bundle2Open, ukulele1Open, cavaquinho1Open,
        bass41Open, bass51Open, banjo41Open, banjo51Open, balalaika1Open, guitar71Open, guitar121Open, mandolin1Open,
        violin1Open, otherInstr1Open, guitars1Open, chordsAllOpen, openChordsOpen, powerChordsOpen, seventhChordsOpen,
        aShapeChordsOpen, eShapeChordsOpen;

    // PlayerPrefs key, token key, code, first xor key, device prefix.
    private static readonly string[][] products =
    {
        new[] { "ProVersionOpen", "MRAKA", "7794", "wibg54f8bBn3E", "mr5" },
        new[] { "GuitarCustomOpen", "UGENI", "1584", "z94tEb8f9Q31", "huo" },
        new[] { "Guitars1Open", "MRKWE", "1643", "bu7ibu490BU833", "93h" },
        new[] { "Other1Open", "FNIWO", "6436", "ubi580NUgIRE43", "h5d" },
        new[] { "Bundle1Open", "IOGNE", "5832", "nN480NFno142f", "rwf" },
        new[] { "Bundle2Open", "POMMF", "5325", "NIO7GE31taw25", "rwe" },
        new[] { "Ukulele1Open", "OUGNE", "1355", "gbaoi3125nlwW", "ird" },
        new[] { "Bass41Open", "MIGOE", "5307", "buge3904GEWFf", "hrs" },
        new[] { "Violin1Open", "FNEOW", "9254", "ubgi4934BUIGEw2", "w6k" },
        new[] { "Banjo41Open", "GIMEP", "2467", "NOINI321nnIWoE", "kuf" },
        new[] { "Balalaika1Open", "OPUIW", "8932", "bu3o2e32Rfbuan1", "ifd" },
        new[] { "Guitar71Open", "CMINO", "5725", "bu2oie38593BWJO", "rm6" },
        new[] { "Guitar121Open", "CWMPI", "1245", "894thb839q3", "ow7" },
        new[] { "Mandolin1Open", "RPIMW", "7832", "894thb839q3", "k6s" },
        new[] { "Chords1Open", "OMFPW", "5643", "bguie389FGU421", "92h" },
        new[] { "Chords2Open", "MOWPF", "9333", "uif48H25nUI1W", "9th" },
        new[] { "Chords3Open", "INOFW", "4834", "gu740BEGU3225g", "5j7" },
        new[] { "Chords4Open", "FNIQO", "1702", "gfwuib298nBUG", "5f9" },
        new[] { "Chords5Open", "FWNOW", "9632", "GEUbi39bUbfuei3", "e8n" },
        new[] { "ChordsAllOpen", "FIPON", "9754", "by497BUIFE324", "3h7" },
    };

    void Awake()
    {
        tm();
    }

    // Reloads every flag from what is stored.
    public void tm()
    {
        // Short-circuiting skips the lower purchases once a higher one is found.
        bool pro = Bought(0), custom = pro || Bought(1), chords = pro || Bought(19);
        proVersion = pro;
        guitarCustomOpen = custom;
        guitars1Open = custom || Bought(2);
        otherInstr1Open = custom || Bought(3);
        bundle1Open = custom || Bought(4);
        bundle2Open = custom || Bought(5);
        ukulele1Open = cavaquinho1Open = custom || Bought(6);
        bass41Open = bass51Open = custom || Bought(7);
        violin1Open = custom || Bought(8);
        banjo41Open = banjo51Open = custom || Bought(9);
        balalaika1Open = custom || Bought(10);
        guitar71Open = custom || Bought(11);
        guitar121Open = custom || Bought(12);
        mandolin1Open = custom || Bought(13);
        chordsAllOpen = chords;
        openChordsOpen = chords || Bought(14);
        powerChordsOpen = chords || Bought(15);
        seventhChordsOpen = chords || Bought(16);
        aShapeChordsOpen = chords || Bought(17);
        eShapeChordsOpen = chords || Bought(18);
    }

    private static bool Bought(int product)
    {
        string[] p = products[product];
        // Only a stored 1 counts as bought; a missing key reads as 0.
        if (PlayerPrefs.GetInt(p[0], 0) != 1) return false;
        // Outside the protected build the key alone is enough.
        if (!GUIChooser.protectedVersion) return true;
        try
        {
            // Non-alphanumeric characters are dropped from the device name, so "My Phone" gives
            // the row's prefix followed by "MyPhone".
            string device = p[4] + Regex.Replace(SystemInfo.deviceName, "[^0-9a-zA-Z]", string.Empty);
            // Undoes two layers in turn, each a base64 decode followed by xor: first with the
            // device string, then with the row's key. The result must equal the row's code.
            return Xor(Base64Decode(Xor(Base64Decode(PlayerPrefs.GetString(p[1], string.Empty)), device)), p[3]) == p[2];
        }
        catch (FormatException)
        {
            // A token that is not valid base64 leaves the product locked.
            return false;
        }
    }

    private static string Xor(string text, string key)
    {
        StringBuilder res = new StringBuilder();
        // The key repeats cyclically: character i is xored with key[i % key.Length].
        for (int i = 0; i < text.Length; i++) res.Append((char)(text[i] ^ key[i % key.Length]));
        return res.ToString();
    }

    private static string Base64Decode(string encoded)
    {
        // The decoded bytes are read as UTF-8 text.
        return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
    }
}
