using UnityEngine;

// Best scores of the chord games, per level and game type, and the stars a score earns.
public static class HighScore
{
    // Scores for one to five stars.
    private static readonly int[] starScores = { 5, 10, 20, 30, 40 };

    public static void CheckHighScore(int level, int score)
    {
        string key = "High_Score_" + level + "_0_game_" + Games.gameType;
        if (score > PlayerPrefs.GetInt(key, 0))
        {
            PlayerPrefs.SetInt(key, score);
            PlayerPrefs.Save();
        }
    }

    public static int HowManyStars(int gameType, int score)
    {
        int stars = 0;
        while (stars < starScores.Length && score >= starScores[stars])
        {
            stars++;
        }
        return stars;
    }
}
