/*
 * Keeps app-wide settings in static fields and Unity PlayerPrefs, so every caller shares one copy.
 * The session cookie and first-play flag read and write PlayerPrefs directly, while
 * InitFromPlayerPrefs loads volume into a static field. SetUserDefaultResolution reads the saved
 * resolution, falls back to GetBestResolution, and passes the result to SetResolution, which
 * parses, records, persists and applies it. The website address is derived from whatever API base
 * ApiAddress holds.
 */
using UnityEngine;
using System;
using System.Text;

public class PrivarenSettings
{
    /// <summary>
    /// Plain mutable statics that are not persisted here; other code reads and changes them
    /// directly.
    /// </summary>
    public static bool leftHandMode = false;
    public static bool DevelopmentMode = false;
    public static bool IntegrationTestingMode = false;
    public static float volumeMaster = 1f;
    public static string countryCode = "US";
    static UserInstrument instrument;
    public static UserInstrument Instrument { get { return instrument; } set { instrument = value; } }

    private const string selectedResolutionPlayerPrefsKey = "SelectedResolution";
    private const string selectedFullscreenPlayerPrefsKey = "SelectedFullscreen";
    private const string isFirstTimePlayKey = "isFirstTimePlay";

    private static LyricsModeEnum _lyricsMode = LyricsModeEnum.Scrolling;

    private static string _currentResolution = string.Empty;

    private static bool _currentFullscreen = false;
    public static string CurrentResolution { get { return _currentResolution; } }
    public static bool CurrentFullscreen { get { return _currentFullscreen; } }

    private static string _playerPrefsKeySessionCookie = "SessionCookie";

    /// <summary>
    /// The default API base is the development host; ApiAddress can replace it, and WebSiteAddress
    /// is derived from it.
    /// </summary>
    private static string _apiAddress = "https://devapi.privaren.com";
    private static string _prodApiAddress = "https://api.privaren.com";

    /// <summary>
    /// Get Session Cookie from Player preferences
    /// </summary>
    public static string SessionCookie
    {
        get
        {
            // Returns null, not an empty string, when no cookie has been stored.
            return PlayerPrefs.HasKey( _playerPrefsKeySessionCookie ) ? PlayerPrefs.GetString( _playerPrefsKeySessionCookie ) : null;
        }
        set
        {
            // Assigning null removes the stored key instead of writing an empty value.
            if( value == null )
            {
                PlayerPrefs.DeleteKey( _playerPrefsKeySessionCookie );
                return;
            }

            // Skips the write and the disk Save when the value is unchanged; the comparison goes
            // through the getter, so a missing key compares as null.
            if( value != SessionCookie )
            {
                PlayerPrefs.SetString( _playerPrefsKeySessionCookie, value );
                PlayerPrefs.Save();
            }
        }
    }

    public static string WebSiteAddress
    {
        get
        {
            // Matches by substring in this order: an address containing "devapi" maps to the dev
            // site, one containing "stagingapi" to staging, and any other to the main app site.
            if( _apiAddress.Contains( "devapi" ) )
            {
                return "https://dev.privaren.com";
            }
            if( _apiAddress.Contains( "stagingapi" ) )
            {
                return "https://staging.privaren.com";
            }
            return "https://app.privaren.com";
        }
    }

    public static string ApiAddress { get { return _apiAddress; } set { _apiAddress = value; } }
    public static string ProdApiAddress { get { return _prodApiAddress; } }

    //The main init function. A good place to load the settings that make logical sense
    public static void InitFromPlayerPrefs()
    {
        // Volume
        volumeMaster = PlayerPrefs.GetFloat( "volumeMaster", volumeMaster );
    }

    public static string TaskCoverImagesAddress
    {
        get
        {
            return "https://s3.amazonaws.com/privaren-public/task-cover-images/";
        }
    }

    public static LyricsModeEnum LyricsMode { get { return _lyricsMode; } }

    public static bool SetUserDefaultResolution()
    {
        // The fallback is an argument, so GetBestResolution runs and reads Screen.resolutions even
        // when a saved value exists.
        string res = PlayerPrefs.GetString( selectedResolutionPlayerPrefsKey, GetBestResolution() );

        // Fullscreen is stored as an int; only 1 means fullscreen, and a missing key gives 0,
        // windowed.
        int full = PlayerPrefs.GetInt( selectedFullscreenPlayerPrefsKey, (int)0 );

        // An empty or null saved string makes this return false without touching the screen.
        if( string.IsNullOrEmpty( res ) )
        {
            return false;
        }

        SetResolution( res, full == 1 );

        return true;
    }

    public static string GetBestResolution()
    {
        var resolutions = Screen.resolutions;
        // Formats the last entry of Screen.resolutions as WIDTHxHEIGHT, e.g. 1920x1080; an empty
        // array would be indexed at -1 and throw.
        return resolutions[ resolutions.Length - 1 ].width + "x" + resolutions[ resolutions.Length - 1 ].height;
    }

    public static void SetResolution( string res, bool fullscreen )
    {
        Debug.Log( "Setting resolution to " + res );

        // Splits at the first 'x': for "1280x720" split is 4, giving width 1280 and height 720; a
        // string without 'x' makes Substring throw, and non-digits make Convert.ToInt32 throw,
        // both before any state changes.
        var split = res.IndexOf( "x" );
        var width = System.Convert.ToInt32( res.Substring( 0, split ) );
        var height = System.Convert.ToInt32( res.Substring( split + 1 ) );

        // Cached so CurrentResolution and CurrentFullscreen report what was last applied.
        _currentResolution = res;
        _currentFullscreen = fullscreen;

        // Persisted so that the next SetUserDefaultResolution call restores this choice.
        PlayerPrefs.SetString( selectedResolutionPlayerPrefsKey, res );
        PlayerPrefs.SetInt( selectedFullscreenPlayerPrefsKey, fullscreen ? 1 : 0 );

        Screen.SetResolution( width, height, fullscreen );
    }

    /// <summary>
    /// Stored inverted: 0 or an absent key means first play, so a fresh install reports true with
    /// no setup.
    /// </summary>
    public static bool IsFirstTimePlay
    {
        get
        {
            // Default is true
            bool value = ( PlayerPrefs.GetInt( isFirstTimePlayKey, 0 ) == 0 );
            return value;
        }
        set
        {
            // True writes 0 and false writes 1, matching the inverted read, then saves at once.
            PlayerPrefs.SetInt( isFirstTimePlayKey, value ? 0 : 1 );
            PlayerPrefs.Save();
        }
    }

    /**
         * Makes URLs unique to prevent caching.
         *
         * @param inputUrl The url to make unique
         * @return The unique URL.
         */
    public static string MakeUrlUniqueToPreventCaching( string inputUrl )
    {
        // A new GUID on every call gives each request a different query string, e.g. url?f=<guid>.
        String uniqueUrl = inputUrl + "?f=" + Guid.NewGuid().ToString();
        return uniqueUrl;
    }

    /// <summary>
    /// By implicit numbering, Guitar is 0 and SopranoUkulele is 1.
    /// </summary>
    public enum UserInstrument
    {
        Guitar = 0,
        SopranoUkulele,
    }

    /// <summary>
    /// Fractions between 0 and 1: the skill-test ratios rise from 0.3 to 0.85, and the star limits
    /// from 0.67 to 0.8.
    /// </summary>
    public class GameConstants
    {
        public const float SkilltestRatioPracticeNeeded = 0.3f;
        public const float SkilltestRatioAlmostThere = 0.5f;
        public const float SkilltestRatioPassed = 0.6f;
        public const float SkilltestRatioSuggestNext = 0.85f;

        public const float SongCompletionTwoStarsLimit = 0.67f;
        public const float SongCompletionThreeStarsLimit = 0.8f;
    }
}
