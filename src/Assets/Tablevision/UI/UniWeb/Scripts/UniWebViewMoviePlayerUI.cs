using System;
using UnityEngine;

// Plays a video from its URL in UniWebView's full-screen player and reports its start, failure and close.
public class UniWebViewMoviePlayerUI : MonoBehaviour, IUrlVideoPlayer
{
    public event EventHandler OnVideoPlaybackStarted;
    public event EventHandler OnVideoPlaybackStartFailed;
    public event EventHandler OnVideoClosed;

    public void PlayVideoFromUrl(string url)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (OnVideoPlaybackStartFailed != null) OnVideoPlaybackStartFailed(this, EventArgs.Empty);
            return;
        }
        if (OnVideoPlaybackStarted != null) OnVideoPlaybackStarted(this, EventArgs.Empty);
        UniWebViewPlugin.PlayVideo(url, CloseVideoPlayer);
    }

    public void CloseVideoPlayer()
    {
        if (this != null && OnVideoClosed != null) OnVideoClosed(this, EventArgs.Empty);
    }
}
