using UnityEngine;

/// <summary>
/// Inherit from this baseclass to create automatically
/// a Singleton MonoBehaviour script. 
/// 
/// This will create a single instance of any MonoBehaviour-scripts
/// which only one instance of it should be available in the Scene.
/// 
/// This includes Managers, Controllers etc. - any singleton scripts that
/// are needed to be defined only once in the Scene.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour {

  private static T instance;

  /// <summary>
  /// Call this in Awake to register this instance to singleton methods.
  /// Note that singleton methods will be available only after Awake; 
  /// accessing them in the constructor or between OnEnabled and Awake
  /// is not possible.
  /// </summary>
  public void RegisterSingleton() {
    // The first registered instance wins. The duplicate's whole GameObject is destroyed, not only
    // this component.
    if (instance != null) {
      Debug.LogError("Trying to register another SingletonBehaviour " + typeof(T) + ", destroying the new instance gameobject. The existing instance is "+SingletonBehaviour<T>.instance.ToString(), SingletonBehaviour<T>.instance);
      GameObject.Destroy(this.gameObject);
    }
    else {
      SingletonBehaviour<T>.instance = this as T;
    }
  }

  /// <summary>
  /// Call this in OnDestroy to unregister this object from singleton methods;
  /// otherwise the static reference prevents the garbage collector (GC) from freeing the singleton memory.
  /// </summary>
  public void UnregisterSingleton() {
    // Only the registered instance clears the reference. A destroyed duplicate therefore leaves
    // the original registered.
    if (instance == this) {
      instance = null;
    }
    else if (instance == null) {
      Debug.LogError("UnregisterSingleton called for SingletonBehaviour type " + typeof(T) + ", instance unregistered already");
    }
  }

  /// <summary>
  /// Prefer avoiding when possible: this is slower than Instance.
  /// </summary>
  /// <returns>The instance, or null if not registered.</returns>
  public static T GetInstance() {
    return instance;
  }

	/// <summary>
	/// Returns null if singleton has not yet been registered.
	/// </summary>
	public static T Instance {
		get { 
			return instance;
		}
    }

}
