/*
 * One row of the metronome key list, shown either as a non-clickable heading or as a key entry
 * that reports its index to KeyWindowScript when clicked.
 */
using UnityEngine;

public class KeyListItem : MonoBehaviour
{
    public UILabel mainTitle;
    public UILabel title;
    public UISprite buttonBG;
    private int key;

    public KeyWindowScript keyWindowScript;

    public void SetLevel(string text)
    {
        mainTitle.text = text;
        title.gameObject.SetActive(false);
        buttonBG.gameObject.SetActive(false);
        // Disabling the background's UIButtonMessage keeps a heading row from sending click
        // messages.
        transform.Find("BG").gameObject.GetComponent<UIButtonMessage>().enabled = false;
    }

    public void SetSubLevel(int newKey, bool open)
    {
        key = newKey;
        mainTitle.gameObject.SetActive(false);

        title.text = string.Empty + MainMetronome.keys[key, 0] + "/" + MainMetronome.keys[key, 1];
    }

    public void ChangeSelectedKey(bool isChoosed)
    {
        if (isChoosed)
        {
            buttonBG.color = Color.white;
        }
        else
        {
            // Fully transparent hides the highlight without deactivating the sprite.
            buttonBG.color = new Color(0f, 0f, 0f, 0f);
        }
    }

    public void ClickItem()
    {
        keyWindowScript.SendNewKey(key);
    }
}
