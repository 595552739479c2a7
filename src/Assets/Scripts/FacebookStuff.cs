using UnityEngine;
#if UNITY_IPHONE
using Facebook.MiniJSON;
#endif

public class FacebookStuff : SingletonBehaviour<FacebookStuff> {
}
