/*
 * Fills a grid with a heading row and one KeyListItem per MainMetronome.keys row, then highlights
 * the metronome's currentKey. Clicked entries call SendNewKey, which moves the highlight, applies
 * the key and asks the metronome to close the window.
 */
using System.Collections;
using UnityEngine;

public class KeyWindowScript : MonoBehaviour
{
    public static bool activeKeyList = false;
    private MainMetronome mainMetro;
    public GameObject keyPref;
    public Transform keyGrid;
    private KeyListItem[] keys;

    private void Awake()
    {
        // Fixed at 11 slots, so MainMetronome.keys may have at most 11 rows; SetKeys writes key
        // row r to slot r.
        keys = new KeyListItem[11];
        mainMetro = SingletonBehaviour<GUIChooser>.Instance.metro;

        StartCoroutine(StarPoint());
    }

    private IEnumerator StarPoint()
    {
        yield return new WaitForEndOfFrame();
        SetKeys();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Highlighting is skipped if slot 0 stayed empty, e.g. when the prefab has no KeyListItem.
        if (mainMetro != null && keys != null && keys.Length > 0 && keys[0] != null)
        {
            HightLightKey(mainMetro.currentKey);
        }
    }

    private void SetKeys()
    {
        GameObject obj = null;
        KeyListItem keyScript = null;
        for (int i = 0; i < MainMetronome.keys.GetLength(0) + 1; i++)
        {
            // Iteration 0 adds the heading row, which is neither stored in keys nor linked back;
            // each later iteration i shows key row i - 1.
            if (i == 0)
            {
                obj = NGUITools.AddChild(keyGrid.gameObject, keyPref);
                keyScript = obj.GetComponent<KeyListItem>();
                if (keyScript != null)
                {
                    keyScript.SetLevel(Localization.Get("metronomeRhythm"));
                }
                obj.name = string.Empty + TuningWindowScript.alphabet[i] + "__" + "Rhythm";
            }
            else
            {
                obj = NGUITools.AddChild(keyGrid.gameObject, keyPref);
                keyScript = obj.GetComponent<KeyListItem>();
                if (keyScript != null)
                {
                    keyScript.SetSubLevel(i - 1, true);
                    keyScript.keyWindowScript = this;
                    keys[i - 1] = keyScript;
                    obj.name = string.Empty + TuningWindowScript.alphabet[i] + "__" + "Rhythm: " + MainMetronome.keys[i - 1, 0] + " " + MainMetronome.keys[i - 1, 1];
                }
            }
        }
        keyGrid.GetComponent<UIGrid>().Reposition();
    }

    public void SendNewKey(int newKey)
    {
        // The old highlight must be cleared before currentKey is overwritten, since currentKey is
        // the only record of which row was lit.
        DisablePrevKey(mainMetro.currentKey);
        mainMetro.currentKey = newKey;
        mainMetro.ChangeKey();
        HightLightKey(newKey);
        CloseWindow();
    }

    private void HightLightKey(int key)
    {
        keys[key].ChangeSelectedKey(true);
    }

    public void DisablePrevKey(int prevKey)
    {
        keys[prevKey].ChangeSelectedKey(false);
    }

    public void CloseWindow()
    {
        mainMetro.CloseWindow();
    }
}
