/*
 * On the stage menu, stored high scores are loaded and shown per stage with a total, then a fade
 * sequence runs. Each stage button stores its index in GameController.StageNumber, fades, and
 * loads the play scene. Escape quits on Android and Windows builds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StageSelect : MonoBehaviour
{
    public HighScoreHolder highScoreHolder;
    public Fade fade;
    public Text totalScoreText;
    public Text[] highScoreTexts;

    private void Start()
    {
        // Must run before UpdateScores, which reads HighScore.
        highScoreHolder.LoadHighScores();

        UpdateScores();

        StartCoroutine(StartFadeIn());
    }

    private IEnumerator StartFadeIn()
    {
        // The two fades run in sequence, each awaited before the next starts.
        yield return fade.FadeIn(0.0f);
        yield return fade.FadeOut(1.0f);
    }

    private void Update()
    {
        if(Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if (Input.GetKeyDown(KeyCode.Escape)) Application.Quit();
        }
    }
    
    private void UpdateScores()
    {
        int total = 0;
        int[] scores = new int[3];
        // Exactly three stages; highScoreTexts needs at least three entries.
        for (int i = 0; i < 3; i++)
        {
            // A stored 125 shows as 1250, formatted "High Score: 1,250" with the current culture's
            // separator.
            int score = highScoreHolder.HighScore(i) * 10;
            scores[i] = score;
            total += score;
            // Stages with no positive score hide their text instead of showing zero.
            if(score > 0)
                highScoreTexts[i].text = "High Score: " + score.ToString("N0");
            else
                highScoreTexts[i].enabled = false;
        }
        
        // For example, 1250 + 0 + 300 gives "Total Score: 1,550".
        if (total > 0)
            totalScoreText.text = "Total Score: " + total.ToString("N0");
        else
            totalScoreText.enabled = false;
    }

    private IEnumerator StartGame(int number)
    {
        // A static field, so the value survives the scene load below.
        GameController.StageNumber = number;
        yield return fade.FadeIn(1.0f);
        SceneManager.LoadScene("Scenes/PlayStage");
    }

    /// <summary>
    /// Button numbers are one-based while stage indices are zero-based.
    /// </summary>
    public void Stage1Pressed()
    {
        StartCoroutine(StartGame(0));
    }

    public void Stage2Pressed()
    {
        StartCoroutine(StartGame(1));
    }

    public void Stage3Pressed()
    {
        StartCoroutine(StartGame(2));
    }
}
