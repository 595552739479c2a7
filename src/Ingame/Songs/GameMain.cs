// The game's root as the step mode asks it: playback may resume after a manual pause unless the game is paused.
public class GameMain : SingletonBehaviour<GameMain>
{
    public bool paused;

    public bool MayResumePlayback()
    {
        return !paused;
    }
}
