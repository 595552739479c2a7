using UnityEngine;

// One page of the intro carousel: its animation plays while the page is centred.
public class CarouselItem : MonoBehaviour
{
    public string clip = "Carousel";

    public void Animate()
    {
        if (GetComponent<Animation>() != null)
        {
            GetComponent<Animation>().Play(clip);
        }
    }

    public void Stop()
    {
        if (GetComponent<Animation>() != null)
        {
            GetComponent<Animation>().Stop();
        }
    }
}
