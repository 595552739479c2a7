/*
 * Plays a video from a URL, closes it, and signals start, failed start and close through events.
 */
using System;

public interface IUrlVideoPlayer
{
    event EventHandler OnVideoPlaybackStarted;
    event EventHandler OnVideoPlaybackStartFailed;
    event EventHandler OnVideoClosed;

    void PlayVideoFromUrl( string url );
    void CloseVideoPlayer();
}
