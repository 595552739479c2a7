/*
 * Sizes a menu button to one fifth of its background width and places it by its object name.
 * Resize runs in Start and once more on the first Update. It sets the collider height per name,
 * sets the widths of the BG and Label children to match, and for several names moves the button to
 * a fixed horizontal slot measured in button widths.
 */
using UnityEngine;

public class MainMenuButton : MonoBehaviour {

    public UISprite background;
    private bool once = false;

    public void Start()
    {
        Resize();
    }

    public void Update()
    {
        if (!once)
        {
            once = true;
            Resize();
        }
    }

    private void Resize()
    {
        // With a background 1000 units wide, size is 200, so Games sits at x = -200 and Tools at x
        // = -400.
        int size = (int)(background.width / 5f);
        if (transform.name.Equals("Tuner"))
        {
            gameObject.GetComponent<BoxCollider>().size = new Vector3(size, 200, 0f);   
        }
        else if (transform.name.Equals("Metronome"))
        {
            gameObject.GetComponent<BoxCollider>().size = new Vector3(size, 150, 0f);
        }
        else if (transform.name.Equals("Library"))
        {
            gameObject.GetComponent<BoxCollider>().size = new Vector3(size, 150, 0f);
        }
        else
        {
            gameObject.GetComponent<BoxCollider>().size = new Vector3(size, 180, 0f);
        }
        transform.Find("BG").GetComponent<UISprite>().width = size;
        transform.Find("Label").GetComponent<UILabel>().width = size - 4;
        switch (transform.name)
        {
            case "Tuner":
                transform.localPosition = new Vector3(0, 60, 0);
                break;
            // Library and Metronome keep their existing position; only their collider and child
            // widths change.
            case "Library":
                break;
            case "Games":
                transform.localPosition = new Vector3(size * -1, 60, 0);
                break;
            case "Metronome":
                break;
            case "Tools":
                transform.localPosition = new Vector3(size * -2, 60, 0);
                break;
            case "SkillTest":
            case "Shop":
                transform.localPosition = new Vector3(size * 2, 60, 0);
                break;
            case "Privaren":
                transform.localPosition = new Vector3(size * 1, 60, 0);
                break;
            
        }
    }
}
