/*
 * Caches the three per-stage best scores. LoadHighScores reads them from PlayerPrefs with 0 as the
 * default, UpdateHighScore overwrites one entry, and Save writes all three back.
 */
using UnityEngine;

public class HighScoreHolder : MonoBehaviour {
    private const string HighScore1st = "HighScore1st";
    private const string HighScore2nd = "HighScore2nd";
    private const string HighScore3rd = "HighScore3rd";
    private int[] highScores = { 0, 0, 0 };

    public void LoadHighScores() {
        highScores[0] = PlayerPrefs.GetInt(HighScore1st, 0);
        highScores[1] = PlayerPrefs.GetInt(HighScore2nd, 0);
        highScores[2] = PlayerPrefs.GetInt(HighScore3rd, 0);
    }

    public int HighScore(int stageNumber) {
        return highScores[stageNumber];
    }

    public void UpdateHighScore(int stageNumber, int score) {
        // Replaces the entry without comparing; the caller passes the best it already keeps.
        highScores[stageNumber] = score;
    }

    public void Save() {
        PlayerPrefs.SetInt(HighScore1st, highScores[0]);
        PlayerPrefs.SetInt(HighScore2nd, highScores[1]);
        PlayerPrefs.SetInt(HighScore3rd, highScores[2]);
    }
}
