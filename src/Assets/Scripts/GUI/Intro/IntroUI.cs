/*
 * Sizes a horizontal intro carousel to the screen and keeps its page indicators in step with the
 * centered item. Awake computes the width in UI units from the UIRoot's active height. It applies
 * that width to the clip region, the grid cell width and each item widget, and stops the
 * CarouselItem of each item that has a widget. Start shows only as many indicators as there are
 * items, recenters them, and starts the first item after a short delay. Update then polls the
 * centered item about every quarter second, parsing its name as a page index to switch the
 * highlighted indicator and the running animation.
 */
using UnityEngine;
using System.Collections;

public class IntroUI : MonoBehaviour
{
    public UIScrollView scrollView;
    public UICenterOnChild centerOnChild;
    public UISprite[] pages;

    private UIWidget[] itemWidgets;
    private CarouselItem[] animators;

    private float width;
    private int currentPage;
    private bool oneTime; 

    void Awake()
    {
        UIRoot root = GameObject.Find("UI Root (2D)").GetComponent<UIRoot>();
        // This is UI units per screen pixel; for example, an active height of 1536 on a
        // 768-pixel-tall screen gives 2, so a 1024-pixel-wide screen becomes a width of 2048
        // units.
        float pixelSize = (float)root.activeHeight / Screen.height;
        width = Mathf.Ceil(Screen.width * pixelSize);

        scrollView.transform.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, 0, width, 1456);

        UIGrid grid = centerOnChild.transform.GetComponent<UIGrid>();
        grid.cellWidth = width;

        UIDragScrollView[] views = grid.GetComponentsInChildren<UIDragScrollView>();
        itemWidgets = new UIWidget[views.Length];
        animators = new CarouselItem[views.Length];

        for (int i = 0; i < views.Length; i++)
        {
            UIWidget w = views[i].GetComponent<UIWidget>();
            // Items without a widget are skipped, which leaves null entries in both arrays at that
            // index.
            if (w == null) {
                continue;
            }
            w.width = (int)width;
            w.height = 1456;            
            itemWidgets[i] = w;
            animators[i] = w.GetComponent<CarouselItem>();
            animators[i].Stop();
        }
    }

    /// <summary>
    /// Adds gb link to the "YS" item in the carousel.
    /// </summary>
    private void AddGBLink()
    {        
        GameObject itemObject = null;
        
        Transform parent = transform.Find("Scroll View/UIGrid/3/Center").transform; // hardcoded. Index of item that holds and shows app icon

        //Load the requested gb/ys sprite to be displayed in carousel
        itemObject = Instantiate(Resources.Load("Prefabs/Carousel/GBLinkiOS"), Vector3.zero, Quaternion.identity) as GameObject;
        if (!itemObject) return;

        itemObject.transform.parent = parent;
        itemObject.transform.localScale = new Vector3(1, 1, 1);
        itemObject.transform.localPosition = new Vector3(-120, 0);

        UIButton button = itemObject.transform.FindChild("Button").GetComponent<UIButton>();
        button.onClick.Add(new EventDelegate(OpenYS));
        itemObject.gameObject.SetActive(true);
    }

    public void OpenYS()
    {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("YS_Carousel_Pressed");
        Analytics a = new Analytics();
        a.SendTrackingInfo(this, "https://itunes.apple.com/gb/app/id959883039", ABText.INTRO.ToString());
    }

    void Start()
    {
        InitIndicators();

        StartCoroutine(AnimateFirst());
    }

    IEnumerator AnimateFirst()
    {
        animators[0].Stop();
        yield return new WaitForSeconds(0.3f);
        animators[0].Animate();
    }

    void InitIndicators()
    {
        for (int i = 0; i < pages.Length; ++i)
        {
            pages[i].gameObject.SetActive(i < itemWidgets.Length);
        }

        // Moving to center
        Transform t = pages[0].transform.parent.transform;
        Vector3 pos = t.localPosition;
        // Shifts the indicator row right by 22 units for each unused indicator; with 5 indicators
        // and 3 items, x grows by 44.
        t.localPosition = new Vector2(pos.x + ((pages.Length - itemWidgets.Length) * 22), pos.y);
    }

    void Update()
    {
        // oneTime keeps at most one CheckPages coroutine running; CheckPages clears it when done,
        // so the check repeats roughly every 0.25 seconds.
        if (!oneTime)
        {
            oneTime = true;
            StartCoroutine(CheckPages());
        }
    }

    IEnumerator CheckPages()
    {
        yield return new WaitForSeconds(0.25f);
        int newpage = 0;
        // Item names are read as their page index; if parsing fails, TryParse yields 0 and the
        // first page is selected.
        int.TryParse(centerOnChild.centeredObject.name, out newpage);
        if (currentPage != newpage)
        {
            pages[currentPage].color = new Color32(80, 80, 80, 255);
            animators[currentPage].Stop();            
            pages[newpage].color = Color.white;
            animators[newpage].Animate();
            currentPage = newpage;
        }
        oneTime = false;
    }

    public void Hide()
    {
        // Opens the tuner through GUIChooser before deactivating the intro object.
        SingletonBehaviour<GUIChooser>.Instance.OpenTuner();
        gameObject.SetActive(false);
    }
}
