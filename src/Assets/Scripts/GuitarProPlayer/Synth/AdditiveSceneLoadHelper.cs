using System.Collections;
using UnityEngine;

/// <summary>
/// Loads a scene beside the open one and waits until it is in, or until the timeout passes.
/// </summary>
public static class AdditiveSceneLoadHelper
{
    public static IEnumerator LoadLevelAdditiveAsync(string sceneName, float timeoutSeconds)
    {
        AsyncOperation load = Application.LoadLevelAdditiveAsync(sceneName);
        float start = Time.realtimeSinceStartup;
        while (!load.isDone && Time.realtimeSinceStartup - start < timeoutSeconds)
        {
            yield return null;
        }
    }
}
