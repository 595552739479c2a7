using UnityEngine;

// The buy button of a shop item: buys the item's product (the item is named after it).
public class ShopButton : MonoBehaviour
{
    void OnClick()
    {
        FindObjectOfType<ShopWindow>().ButtonPressed(GetComponentInParent<ShopItem>().name);
    }
}
