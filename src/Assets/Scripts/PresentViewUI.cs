/*
 * Plays the chord presentation animation, then reactivates the title and name panels and bounces
 * them in; BounceTitle replays only the title bounce. Awake has to run first, because it finds
 * both child objects.
 */
using UnityEngine;

public class PresentViewUI : MonoBehaviour 
{
	private GameObject titleGO;
	private GameObject nameGO;
	
	
	
    private void Awake()
    {
        titleGO = transform.Find("Title").gameObject;
        nameGO = transform.Find("NameBG").gameObject;
    }

    public void PresentChord()
    {
        animation.Play("PresentChord", PlayMode.StopAll);
        RunRestAnimations();
    }

    public void RunRestAnimations()
    {
        titleGO.SetActive(true);
        titleGO.animation.Play("BounceTopPanel");

        nameGO.SetActive(true);
        nameGO.animation.Play("BounceInBottom");
    }

    public void BounceTitle()
    {
        titleGO.animation.Play("BounceTopPanel");
    }
}
