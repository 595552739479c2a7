using UnityEngine;

// Runs coroutines for objects that are not MonoBehaviours or may be disabled; lives as long as the app.
public class CoroutineRunner : SingletonBehaviour<CoroutineRunner>
{
    void Awake()
    {
        RegisterSingleton();
        DontDestroyOnLoad(gameObject);
    }
}
