using UnityEngine;
using System.Collections;

// Shows its "Label" with a text, scales it in from nothing and out again (the +5 s and correct-chord circles).
public class ThingsScaler : MonoBehaviour
{
    public float showSeconds = 0.5f;

    public void ScaleInOut(string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            transform.Find("Label").GetComponent<UILabel>().text = text;
        }
        StopAllCoroutines();
        gameObject.SetActive(true);
        StartCoroutine(Scale());
    }

    IEnumerator Scale()
    {
        for (float t = 0f; t < 1f; t += 0.2f)
        {
            transform.localScale = Vector3.one * t;
            yield return null;
        }
        transform.localScale = Vector3.one;
        yield return new WaitForSeconds(showSeconds);
        transform.localScale = Vector3.zero;
    }
}
