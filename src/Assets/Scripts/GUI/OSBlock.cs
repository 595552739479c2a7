/*
 * Deactivates its object when ios is set, at Start and, if update is set, on every frame; without
 * update, the component removes itself after Start.
 */
using UnityEngine;

public class OSBlock : MonoBehaviour
{
    public bool update = false;
    public bool ios = false;
    public bool android = false;
    public bool wp8 = true;
    public bool blackBerry = true;
    public bool amazon = true;

    void Start()
    {
        if (ios)
        {
            gameObject.SetActive(false);
        }
        if(!update)
        {
            Destroy(this);
        }
    }

    void Update()
    {
        if (update && ios)
        {
            gameObject.SetActive(false);
        }
    }
}
