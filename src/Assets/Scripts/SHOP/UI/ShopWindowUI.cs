using UnityEngine;

// The shop screen: lays out an item per product of the open tab (0 instruments and tunings, 1 chords),
// shows "loading" until the store has answered, and blocks input while a purchase runs.
public class ShopWindowUI : MonoBehaviour
{
    public GameObject itemPrefab;
    public UIGrid grid;
    public GameObject loading;
    public GameObject shadow;

    public void LoadingText(bool show)
    {
        loading.SetActive(show);
    }

    public void Set(string[] productIds, int tab)
    {
        foreach (ShopItem old in grid.GetComponentsInChildren<ShopItem>(true))
        {
            // Detaches first, because Destroy waits until the end of the frame and Reposition
            // below would still lay out the old items.
            old.transform.parent = null;
            Destroy(old.gameObject);
        }
        foreach (string id in productIds)
        {
            // Tab 1 takes only the ids containing "chords"; every other tab takes only the ids
            // without it.
            if (id.Contains("chords") == (tab == 1))
            {
                NGUITools.AddChild(grid.gameObject, itemPrefab).GetComponent<ShopItem>().Set(id);
            }
        }
        grid.Reposition();
    }

    public void DisablePriceForItem(string productId)
    {
        // Looks the item up by child name; an unknown id is ignored.
        Transform item = grid.transform.Find(productId);
        if (item != null)
        {
            item.GetComponent<ShopItem>().DisablePrice();
        }
    }

    // The restore button.
    public void Restore()
    {
        // Needs a ShopWindow somewhere in the scene.
        FindObjectOfType<ShopWindow>().RestorePressed();
    }
}
