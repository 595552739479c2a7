/*
 * Drives one chord toggle button in the custom pack menu: the parent object's name is parsed as
 * the pack number and the button's own name as the chord number. On enable it asks CustomPackMenu
 * whether that pack is open, paints open and closed states in different greys, clears the
 * selection and resets the menu's shared chosen-chord count. Clicks on an open pack toggle
 * selection and report it through ChordPressed, while clicks on a closed pack show the unlock
 * prompt.
 */
using UnityEngine;

public class GameCustomButton : MonoBehaviour
{

    private CustomPackMenu cpm;
    private UISprite sprite;
    /// <summary>
    /// Cleared on every enable, so a reopened menu starts with nothing chosen.
    /// </summary>
    private bool isActive = false;
    private bool isOpen;

    void Awake()
    {
        cpm = GameObject.FindWithTag("CustomMiniGame").GetComponent<CustomPackMenu>();
        sprite = transform.GetComponent<UISprite>();
    }

	void OnEnable()
	{       
        isActive = false;
        
        int number = -1;
        // A parent name that is not a number gives 0, because TryParse writes 0 on failure.
        int.TryParse(transform.parent.name, out number);
        isOpen = cpm.CheckPacks(number);

        if (isOpen)
        {
            sprite.color = new Color32(93, 93, 93, 255);
            transform.GetChild(0).GetComponent<UILabel>().color = Color.white;
        }
        else
        {
            sprite.color = new Color32(33, 33, 33, 255);
            transform.GetChild(0).GetComponent<UILabel>().color = new Color32(93, 93, 93, 255);
        }

        sprite.flip = UIBasicSprite.Flip.Nothing;

        if(cpm != null)
        {
            cpm.amountOfChoosedChords = 0;
        }
	}

    public void Clicked()
    {
        if(isOpen)
        {
            // Selecting is allowed while the shared count is at most 5; deselecting an active
            // chord is always allowed, so a full selection can still shrink.
            if(cpm.amountOfChoosedChords <= 5 || isActive)
            {
                isActive = !isActive;
                
                if (!isActive)
                {
                    sprite.flip = UIBasicSprite.Flip.Nothing;
                    sprite.color = new Color32(93, 93, 93, 255);
                }
                else
                {
                    sprite.flip = UIBasicSprite.Flip.Vertically;
                    sprite.color = new Color32(128, 201, 0, 255);
                }

                int number = 0;
                int number2 = 0;
                int.TryParse(transform.name, out number);
                int.TryParse(transform.parent.name, out number2);

                cpm.ChordPressed(isActive, number, number2);
            }
            else
            {
                WarningPopUp.ShowWarningWindow(true, "tooManyChoosedTitle", "tooManyChoosedText");
            }
        }
        else
        {
            cpm.ShowUnlock();
        }
    }
}
