using UnityEngine;

public class NewResizeGUI : MonoBehaviour
{
    [SerializeField]
    public bool deviceType = true;
    private const float defaultPhoneX = 640f;
    private const float defaultPhoneY = 960f;
    private const float defaultTabletX = 1024;
    private const float defaultTabletY = 768f;

    //Sets the first variable of Screen.width or Screen.height depending on whichever is the greater
    private float currentScreenWidth = 0f;
    //Sets the second variable of Screen.width or Screen.height depending on whichever is the lesser
    private float currentScreenHeight = 0f;

    //[Number attempts to determine When to stop calling
    private int times;


    //This transform field is our transform value to directly access our game object's tranform component values
    private Transform mTransform = null;

    /// <summary>
    ///  Executes only once within the lifetime of our game object/ the game object belongs to
    /// </summary>
    void Awake()
    {
        mTransform = gameObject.transform;
    }

    /// <summary>
    /// Executes at the start of the script. Invoked only once.
    /// </summary>
    void Start()
    {
        Resize();
    } 

    //Executes once per frame update
    void Update()
    {
        times++;
        //Destroy the script after 100 runs to improve performance
        if(times == 100)
        {
            Destroy(this);
        }
    }

    //Method handling resizing at the start of game.
    private void Resize()
    {
        //First check for if device Type is phone
        if(deviceType)
        {
            //This determines the currentScreenWidth and Height depending on the direction(i.e portrait or landscape)
            if (Screen.width > Screen.height)
            {
                currentScreenWidth = Screen.width;
                currentScreenHeight = Screen.height;
            }
            else
            {
                currentScreenWidth = Screen.height;
                currentScreenHeight = Screen.width;
            }
            //This is used in decided whether resizing should happen
            float screenSizeRatio = currentScreenWidth / (currentScreenHeight * 1f);
            //We check for sizes less than certain ratio and do the appropriate scaling
            if (screenSizeRatio < 1.3f)
            {
                float targetScale = 1.0f - ((int)(((1.33f - screenSizeRatio) * 10.0f) / 0.5f) * 0.055f);


                mTransform.localScale = new Vector3(targetScale, targetScale, targetScale);
            }                         
        }
        //This should be the description of a tablet
        else
        {
            //This determines the currentScreenWidth and Height depending on the direction(i.e portrait or landscape)
            if (Screen.width > Screen.height)
            {
                currentScreenWidth = Screen.height;
                currentScreenHeight = Screen.width;
            }
            else
            {
                currentScreenWidth = Screen.width;
                currentScreenHeight = Screen.height;
            }

            //This is used in decided whether resizing should happen
            float screenSizeRatio = currentScreenWidth / (currentScreenHeight * 1f);
            //We check for sizes less than certain ratio and do the appropriate scaling
            if (screenSizeRatio < 0.65f)
            {
                float targetScale = 1.0f - ((int)(((0.66f - screenSizeRatio) * 10.0f) / 0.25f) * 0.057f);

                mTransform.localScale = new Vector3(targetScale, targetScale, targetScale);
            }
        }
    }
}
