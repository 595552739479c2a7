/*
 * Draws a debug IMGUI panel that lists syllabus songs, loads the chosen one and drives gameplay
 * controls. OnGUI shows song buttons only while nothing is loading and gameplay is inactive. A
 * click starts PlaySong, which clears cached song data, waits for the download, then hands the
 * song to MainGameplayController. The loadingSong flag is the state both share. During gameplay
 * the panel offers pause or play, restart, exit when paused, and a lives readout.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Simple tester GUI component for replaying a songs quickly and accessing some gameplay controls.
/// </summary>
public class YsMGPTestGUI : MonoBehaviour
{
    public bool loadingSong = false;

    public IEnumerator PlaySong( SongData data )
    {
        loadingSong = true;

        // Yields on the nested coroutine, so cleanup finishes before the loading checks run.
        yield return SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine( SingletonBehaviour<SongDataManager>.Instance.CleanUpAllSongDataFromMemory( data.SongId ) );

        // Starts a download only when none is running, so a song that is already loading isn't
        // fetched twice.
        if( !data.AllDataLoaded && !data.IsLoading() )
        {
            data.DownloadResources();
        }

        while( data.IsLoading() )
        {
            yield return null;
        }

        // Clearing the flag on failure brings the song buttons back.
        if( !data.AllDataLoaded )
        {
            Debug.Log( "Could not load the song, try again!" );
            loadingSong = false;
            yield break;
        }

        MainGameplayController controller = SingletonBehaviour<MainGameplayController>.Instance;
        controller.SetSongData( data, null );
        controller.EnterMainGameplay( false, true );

        loadingSong = false;
    }

    void OnGUI()
    {
        SongDataManager songDataManager = SingletonBehaviour<SongDataManager>.Instance;
        if( songDataManager == null )
        {
            return;
        }

        MainGameplayController mainGameController = SingletonBehaviour<MainGameplayController>.Instance;

        if( mainGameController == null )
        {
            return;
        }

        if( songDataManager.RefreshingSongsFromServer )
        {
            GUILayout.Box( "Refreshing song list from server" );
            return;
        }

        if( !loadingSong && !mainGameController.InMainGamePlay && GUILayout.Button( "Refresh song list from server" ) )
        {
            songDataManager.RefreshSongListFromServer();
        }

        var songs = songDataManager.SyllabusSongs;

        if( !loadingSong && !mainGameController.InMainGamePlay )
        {
            foreach( var song in songs )
            {
                if( GUILayout.Button( "Play " + song.Title ) )
                {
                    // Runs on CoroutineRunner, so the load is not tied to this component's own
                    // lifetime.
                    SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine( this.PlaySong( song ) );
                }
            }
        }

        if( loadingSong )
        {
            GUILayout.Box( "Loading song..." );
        }

        if( mainGameController.InMainGamePlay )
        {
            bool isPlaying = mainGameController.IsPlaying();

            if( isPlaying )
            {
                if( GUILayout.Button( "Pause" ) )
                {
                    mainGameController.Pause();
                }
            }
            else
            {
                if( GUILayout.Button( "Play" ) )
                {
                    mainGameController.Play();
                }
            }

            if( GUILayout.Button( "Restart" ) )
            {
                mainGameController.Restart();
            }

            // Exit is offered only while gameplay is paused.
            if( !isPlaying )
            {
                if( GUILayout.Button( "Exit" ) )
                {
                    mainGameController.ExitMainGameplay();
                }
            }

            ScoringHandler scoring = SingletonBehaviour<ScoringHandler>.Instance;
            if( scoring != null )
            {
                GUILayout.Box( "Lives: " + scoring.scoreCalculator.Lives );
            }
        }
    }
}
