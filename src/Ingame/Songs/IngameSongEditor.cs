// The in-game song editor's hooks that the play-along asks: this build has no editor open.
public class IngameSongEditor : SingletonBehaviour<IngameSongEditor>
{
    public static bool IsEditorActive()
    {
        return GetInstance() != null;
    }

    // Hands the song being edited to the play-along.
    public void PassEditorSongToExerciseSong()
    {
    }
}
