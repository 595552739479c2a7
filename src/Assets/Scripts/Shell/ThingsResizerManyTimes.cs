using UnityEngine;
using System.Collections;

// A pulse: the object grows by resizeValue (and, unless oneValue, shrinks back past it by resizeValue2)
// and returns to its own scale; it can be started again at any time.
public class ThingsResizerManyTimes : MonoBehaviour
{
    public bool animateOnStart = true;
    public bool oneValue = true;
    public float resizeValue = 0.2f;
    public float resizeValue2 = 0.2f;
    public float speedStep = 0.05f;

    private Vector3 defaultScale;

    void Awake()
    {
        defaultScale = transform.localScale;
    }

    void Start()
    {
        if (animateOnStart)
        {
            Animate();
        }
    }

    public void Default()
    {
        StopAllCoroutines();
        transform.localScale = defaultScale;
    }

    public void Animate()
    {
        Default();
        StartCoroutine(Pulse());
    }

    IEnumerator Pulse()
    {
        float[] targets = oneValue ? new float[] { resizeValue, 0f } : new float[] { resizeValue, resizeValue - resizeValue2, 0f };
        float current = 0f;
        foreach (float target in targets)
        {
            while (!Mathf.Approximately(current, target))
            {
                current = Mathf.MoveTowards(current, target, Mathf.Abs(speedStep));
                transform.localScale = defaultScale * (1f + current);
                yield return null;
            }
        }
    }
}
