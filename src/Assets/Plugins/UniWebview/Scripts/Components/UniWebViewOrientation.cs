using UnityEngine;
using System;

/// <summary>
/// Enum to indicate webview's orientation when displayed.
/// This enum is introduced to avoid using Unity's ScreenOrientation, otherwise mobile's orientation setting should be changed to 360.
/// This enum will not affecting Unity's screen orientation.
/// Note: Orientation is only available on mobile.
/// </summary>
public enum UniWebViewOrientation
{

    /// <summary>
    /// Portrait orientation mode.
    /// </summary>
    Portrait,

    /// <summary>
    /// LandScape orientation mode.
    /// </summary>
    LandScape
}
