/*
 * Builds the tuning list and tracks which row is chosen. Awake adds, for each group in turn, a
 * header row, then either the group's tuning rows or, for the group with no tuning list, three
 * custom slots read from PlayerPrefs and a "new" row. Each row is named with an id: the group's
 * letter, "0", a position letter, "_", then a key. The first letter ties rows to their header in
 * ShowTuningSubLevel, and the whole name is what ChooseItem and DeleteConfirmed look for.
 * tuningMidis maps ids to note arrays, which ChooseOtherTuning copies into
 * TuningsAndInstruments.midi, while choosedTemp holds the row picked in this window.
 */
using System.Collections.Generic;
using UnityEngine;

// The tuning list: one header per group of tunings, the group's tunings below it (open or locked by the shop's
// flags), the three custom slots; hands the chosen tuning to TuningsAndInstruments.
public class TuningWindowScript : MonoBehaviour
{
    /// <summary>
    /// Maps a group index or position to the letter used in row ids; position letters start at "b"
    /// because headers use "_".
    /// </summary>
    public static string[] alphabet = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };

    /// <summary>
    /// tunings and midis are parallel arrays; a null tunings marks the custom group.
    /// </summary>
    private class Group
    {
        public string key;
        /// <summary>
        /// Read once, when the list is built.
        /// </summary>
        public System.Func<bool> open;
        public string[] tunings;
        public int[][] midis;
    }

    // Each tuning's localisation key holds the token by which TuningsAndInstruments knows its instrument.
    private static readonly Group[] groups =
    {
        new Group { key = "stan0", open = () => true, tunings = new string[0], midis = new int[0][] },
        new Group { key = "alte0", open = () => SaveShop.guitars1Open, tunings = new[] { "stan1", "stan2", "stan3" },
            midis = new[] { new[] { 38, 45, 50, 55, 59, 64 }, new[] { 39, 44, 49, 54, 58, 63 }, new[] { 38, 43, 48, 53, 57, 62 } } },
        new Group { key = "powe0", open = () => SaveShop.bundle1Open, tunings = new[] { "powe1", "powe2" },
            midis = new[] { new[] { 36, 43, 48, 53, 57, 62 }, new[] { 35, 42, 47, 52, 56, 61 } } },
        new Group { key = "cust0", open = () => SaveShop.guitarCustomOpen, tunings = null, midis = null },
        new Group { key = "open0", open = () => SaveShop.bundle2Open, tunings = new[] { "open1", "open2", "open3" },
            midis = new[] { new[] { 38, 43, 50, 55, 59, 62 }, new[] { 38, 45, 50, 54, 57, 62 }, new[] { 38, 45, 50, 55, 57, 62 } } },
        new Group { key = "guit70", open = () => SaveShop.guitar71Open, tunings = new[] { "guit71" },
            midis = new[] { new[] { 35, 40, 45, 50, 55, 59, 64 } } },
        new Group { key = "guit120", open = () => SaveShop.guitar121Open, tunings = new[] { "guit121" },
            midis = new[] { new[] { 52, 40, 57, 45, 62, 50, 67, 55, 59, 59, 64, 64 } } },
        new Group { key = "bass0", open = () => SaveShop.bass41Open, tunings = new[] { "bass41", "bass51" },
            midis = new[] { new[] { 28, 33, 38, 43 }, new[] { 23, 28, 33, 38, 43 } } },
        new Group { key = "banj0", open = () => SaveShop.banjo41Open, tunings = new[] { "banj41", "banj51" },
            midis = new[] { new[] { 48, 55, 62, 69 }, new[] { 67, 50, 55, 59, 62 } } },
        new Group { key = "ukul0", open = () => SaveShop.ukulele1Open, tunings = new[] { "ukul1", "cava1" },
            midis = new[] { new[] { 67, 60, 64, 69 }, new[] { 62, 67, 71, 74 } } },
        new Group { key = "mand0", open = () => SaveShop.mandolin1Open, tunings = new[] { "mand1" },
            midis = new[] { new[] { 55, 55, 62, 62, 69, 69, 76, 76 } } },
        new Group { key = "bala0", open = () => SaveShop.balalaika1Open, tunings = new[] { "bala1" },
            midis = new[] { new[] { 64, 64, 69 } } },
        new Group { key = "vili0", open = () => SaveShop.violin1Open, tunings = new[] { "vili1" },
            midis = new[] { new[] { 55, 62, 69, 76 } } },
    };

    public GameObject itemPrefab;
    public GameObject newItemPrefab;
    public Transform grid;
    public GameObject deleteWindow;

    private TunerGUI tunerGUI;
    private string choosedTemp;
    private string itemToDelete;
    private readonly Dictionary<string, int[]> tuningMidis = new Dictionary<string, int[]>();

    void Awake()
    {
        // Needs GUIChooser and its tuner root to exist before this window wakes.
        tunerGUI = SingletonBehaviour<GUIChooser>.Instance.root;
        choosedTemp = tunerGUI.tuningsAndInstruments.choosedTuning;
        for (int g = 0; g < groups.Length; g++)
        {
            Group group = groups[g];
            bool open = group.open();
            // Group 1's header, for example, is "b0__alte0".
            AddItem(alphabet[g] + "0__" + group.key).SetHeader(alphabet[g] + "0__" + group.key, open);
            if (group.tunings == null)
            {
                for (int slot = 0; slot < 3; slot++)
                {
                    // Unused slots read "empty"; the row id keeps a stored name from its fifth
                    // character on.
                    string name = PlayerPrefs.GetString("CustomT_" + slot + "_Name", "empty");
                    string id = alphabet[g] + "0" + alphabet[slot + 1] + "_" + (name.Equals("empty") ? name : name.Substring(4));
                    int[] midi = new int[6];
                    // Custom tunings always have six strings; a missing value reads as 40.
                    for (int i = 0; i < 6; i++) midi[i] = PlayerPrefs.GetInt("CustomT_" + slot + "_Midi" + i, 40);
                    AddItem(id).SetSubCustom(name.Equals("empty") ? name : id, open, midi, 6);
                }
                // "z" puts the new row's id after the slots, e.g. "d0z_new" for the group at index
                // 3.
                AddItem(alphabet[g] + "0z_new", newItemPrefab).SetSubNewCustom(open);
            }
            // Skipped for the custom group, whose tunings is null.
            for (int t = 0; group.tunings != null && t < group.tunings.Length; t++)
            {
                // Group 1's first tuning becomes "b0b_stan1".
                string id = alphabet[g] + "0" + alphabet[t + 1] + "_" + group.tunings[t];
                tuningMidis[id] = group.midis[t];
                AddItem(id).SetSubLevel(group.tunings[t], open, group.midis[t], group.midis[t].Length);
            }
            // Rows of open groups are shown now; locked groups keep their rows as created.
            if (open)
            {
                ShowTuningSubLevel(alphabet[g] + "0__" + group.key, false);
            }
        }
        // The default tuning has no row of its own above, but can still be chosen by its id.
        tuningMidis[TuningsAndInstruments.DEFAULT_GUITAR_TUNING] = new[] { 40, 45, 50, 55, 59, 64 };
        if (deleteWindow != null)
        {
            deleteWindow.SetActive(false);
        }
        // Reposition once, after every row has been added.
        grid.GetComponent<UIGrid>().Reposition();
        ChooseItem(choosedTemp);
    }

    private TuningListItem AddItem(string id, GameObject prefab = null)
    {
        GameObject item = NGUITools.AddChild(grid.gameObject, prefab != null ? prefab : itemPrefab);
        item.name = id;
        return item.GetComponent<TuningListItem>();
    }

    public string GetChoosedTuningTemp()
    {
        return choosedTemp;
    }

    // Takes the tuning; a non-custom one's notes go to TuningsAndInstruments at once (custom ones it reads itself).
    public void ChooseOtherTuning(string id)
    {
        int[] midi;
        choosedTemp = id;
        // Custom and other unlisted ids leave the instrument's notes as they are.
        if (tuningMidis.TryGetValue(id, out midi))
        {
            // Clearing first zeroes the strings a shorter tuning lacks: a 4-string bass after a
            // 6-string guitar leaves entries 4 and 5 at 0.
            System.Array.Clear(tunerGUI.tuningsAndInstruments.midi, 0, tunerGUI.tuningsAndInstruments.midi.Length);
            // The target must be at least as long as the tuning, 12 for the 12-string, or CopyTo
            // throws.
            midi.CopyTo(tunerGUI.tuningsAndInstruments.midi, 0);
        }
        ChooseItem(id);
    }

    public void CancelTuning()
    {
        // Goes back to the tuning TuningsAndInstruments holds.
        choosedTemp = tunerGUI.tuningsAndInstruments.choosedTuning;
        ChooseItem(choosedTemp);
    }

    // Highlights the row of the tuning in use.
    public void ChooseItem(string id)
    {
        // Passing true includes hidden rows, so their colour is also right when they are shown
        // later.
        foreach (TuningListItem item in grid.GetComponentsInChildren<TuningListItem>(true))
        {
            item.background.color = item.name == id ? new Color32(128, 201, 0, 255) : new Color32(36, 36, 36, 255);
        }
    }

    public void ShowTuningSubLevel(string header, bool hide)
    {
        foreach (TuningListItem item in grid.GetComponentsInChildren<TuningListItem>(true))
        {
            // Rows sharing the header's first letter are toggled, except the header itself and
            // empty custom slots, which remain as they are.
            if (item.name[0] == header[0] && item.name != header && !item.name.Substring(4).Equals("empty"))
            {
                item.gameObject.SetActive(!hide);
            }
        }
        grid.GetComponent<UIGrid>().Reposition();
    }

    public void DisableItemsBeforeGoingToCustomWindow()
    {
        grid.gameObject.SetActive(false);
    }

    public void ShowDeleteWindow(bool show, string itemName)
    {
        // Remembered for DeleteConfirmed; cancelling sets it to null.
        itemToDelete = itemName;
        deleteWindow.SetActive(show);
    }

    public void CancelDelete()
    {
        ShowDeleteWindow(false, null);
    }

    // The delete window's yes button.
    public void DeleteConfirmed()
    {
        // Looks the row up by name among the grid's direct children, so ShowDeleteWindow must have
        // been given an existing row's id.
        grid.Find(itemToDelete).GetComponent<TuningListItem>().Delete();
        ShowDeleteWindow(false, null);
        grid.GetComponent<UIGrid>().Reposition();
    }
}
