// One test a job of ../shared/jobs.md, through the start's scenes and typed commands, then the
// rules that the jobs rest on. Scene times below count from the play scene's load.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The scripts keep static state (bests, stage number, PlayerPrefs): no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a fresh instance for each test, so this constructor runs before every test and each
/// one starts with no saved bests; tests that need a best set it after this point.
/// </summary>
public class JobTests {
    public JobTests() {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Feeds a whole script, one command per line, to Program.Run and returns all it wrote; tests
    /// start with it and read the title's texts from the result, as "name: text" lines.
    /// </summary>
    static string Run(string commands) {
        var output = new StringWriter();
        Program.Run(new StringReader(commands), output);
        return output.ToString();
    }

    /// <summary>
    /// Sends one further command to the game that Run left running and returns only that command's
    /// output, so state carries over from call to call.
    /// </summary>
    static string Do(string command) {
        var output = new StringWriter();
        Program.Command(command, output);
        return output.ToString();
    }

    // Opens the stage from the title: its scene runs from about 0.1 s on.
    static void Stage(int number) => Run($"press Stage{number}\nwait 1.1");

    /// <summary>
    /// Order follows Engine.Objects, and tests rely on it: First and Last pick persons, and
    /// position lists are compared in that order.
    /// </summary>
    static IEnumerable<T> All<T>() => Engine.Objects.Select(o => o.GetComponent<T>()).Where(c => c != null);
    /// <summary>
    /// First throws when no object has the name, so a missing object fails the test here.
    /// </summary>
    static GameObject Find(string name) => Engine.Objects.First(o => o.name == name);
    static string TextOf(string name) => Find(name).GetComponent<Text>().text;
    /// <summary>
    /// Single also checks that exactly one controller exists; zero or two would throw.
    /// </summary>
    static GameController Game => All<GameController>().Single();
    static Player Player => All<Player>().Single();
    static float PlayerX => Player.transform.position.x;
    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// activeSelf is the object's own flag, so it does not reflect a hidden parent.
    /// </summary>
    static bool BackShown => Find("BackButton").activeSelf;
    /// <summary>
    /// Transform.Find with a plain name searches only direct children and gives null when none
    /// match.
    /// </summary>
    static Transform Light(Component owner) => owner.transform.Find("Flashlight");
    /// <summary>
    /// The red channel serves as brightness: tests expect 1 when lit and 0.3 when a cloud covers
    /// the moon.
    /// </summary>
    static float Brightness(Component c) => c.GetComponent<SpriteRenderer>().material.color.r;
    /// <summary>
    /// Enumerating a Transform yields its direct children, so only marks hung right under the owner
    /// count.
    /// </summary>
    static IEnumerable<GameObject> Marks(Component owner) => owner.transform.Cast<Transform>().Select(t => t.gameObject).Where(o => o.name == "DetectEmotion");

    /// <summary>
    /// Takes the first run of digits: "(+12&lt;size=16&gt; 点 / 秒&lt;/size&gt;)" gives 12, and the
    /// later 16 is never reached.
    /// </summary>
    static int Rate(string addScore) => int.Parse(Regex.Match(addScore, @"\d+").Value);

    /// <summary>
    /// Reads the single FadeUI's private material through reflection; its _Range is near 1 when the
    /// screen is covered and 0 when it is clear.
    /// </summary>
    static float FadeRange() {
        FieldInfo mat = typeof(FadeUI).GetField("mat", BindingFlags.Instance | BindingFlags.NonPublic);
        return ((Material)mat.GetValue(All<FadeUI>().Single())).GetFloat("_Range");
    }

    // Walks stage 1 to the goal, crossing the persons while clouds hide the moon.
    static void FinishStage1() {
        // From the stage's start the player is walked to poles 5, 11, 17 and then 29. That leaves
        // it one pole short of 35, the last pole, which the goal tests tap.
        Stage(1);
        foreach (string command in new[] { "wait 2.2", "tap 5 0", "wait 2.5", "tap 11 0", "wait 1.8", "tap 17 0", "wait 16", "tap 29 0", "wait 18" }) Do(command);
    }

    [Fact]
    public void TitleShowsTheSavedBestsAndHidesZeros() {
        // No commands at all, so the output is the title screen as it opens; bests of zero leave
        // out their lines.
        string screen = Run("");
        Assert.DoesNotContain("High Score", screen);
        Assert.DoesNotContain("Total Score", screen);

        // Bests show at ten times their stored value, with commas: 1200 becomes 12,000 and 3
        // becomes 30. The total is (1200 + 3) × 10 = 12,030, and the unset second stage has no
        // line.
        PlayerPrefs.SetInt("HighScore1st", 1200);
        PlayerPrefs.SetInt("HighScore3rd", 3);
        screen = Run("");
        Assert.Contains("Stage1HighScore: High Score: 12,000", screen);
        Assert.DoesNotContain("Stage2HighScore", screen);
        Assert.Contains("Stage3HighScore: High Score: 30", screen);
        Assert.Contains("TotalScore: Total Score: 12,030", screen);
    }

    [Fact]
    public void TitleOpensCoveredAndUncoversOverOneSecond() {
        Run("");
        Assert.True(FadeRange() > 0.95f);
        Do("wait 0.5");
        Assert.InRange(FadeRange(), 0.4f, 0.6f);
        Do("wait 0.6");
        Assert.Equal(0, FadeRange());
    }

    [Fact]
    public void StageButtonCoversTheScreenThenLoadsThatStage() {
        // The first wait lets the title's fade finish before the button is pressed.
        Run("wait 1\npress Stage2\nwait 0.5");
        Assert.Equal(1, GameController.StageNumber);
        Assert.Equal("Scenes/StageSelect", Scene);
        // Half a second in, the old scene is still up and half covered; it loads only once the
        // cover is complete, and the new scene opens covered.
        Assert.InRange(FadeRange(), 0.4f, 0.6f);
        Do("wait 0.6");
        Assert.Equal("Scenes/PlayStage", Scene);
        Assert.True(FadeRange() > 0.9f);
        // These positions differ from stage 1's 11, 23, 27, 30, which shows stage 2's layout was
        // loaded.
        Assert.Equal(new float[] { 5, 9, 23, 27 }, All<Person>().Select(p => p.transform.position.x));
    }

    [Fact]
    public void EscapeOnTheTitleQuits() {
        // After escape, the later press and wait change nothing: the scene stays the title.
        Run("escape\npress Stage1\nwait 2");
        Assert.True(Engine.quit);
        Assert.Equal("Scenes/StageSelect", Scene);
    }

    [Fact]
    public void TitleDollSwingsThenCrossesSwappingTheShownFigure() {
        Run("");
        Transform ninja = Find("Ninja").transform, pharmacist = Find("Pharmacist").transform;
        var shownNinja = new List<bool>();
        var x = new List<float>();
        // Seventy samples 0.1 s apart span seven seconds. Each one checks that the two figures
        // share position and rotation and that exactly one of them shows its sprites.
        for (int i = 0; i < 70; i++) {
            Do("wait 0.1");
            Assert.Equal(ninja.position, pharmacist.position);
            Assert.Equal(ninja.rotation, pharmacist.rotation);
            bool ninjaShown = ninja.Cast<Transform>().All(c => c.GetComponent<SpriteRenderer>().enabled);
            Assert.NotEqual(ninjaShown, pharmacist.Cast<Transform>().Any(c => c.GetComponent<SpriteRenderer>().enabled));
            shownNinja.Add(ninjaShown);
            x.Add(ninja.position.x);
        }
        // Four one-second swings at -4.5, then a two-second cross to 4.5.
        Assert.All(x.Take(38), v => Assert.Equal(-4.5f, v));
        // Skipping the samples near the four-second mark leaves slack for timing. During the cross
        // both figures appear; the second one must show at least once.
        Assert.Single(shownNinja.Take(38).Distinct());
        Assert.Equal(2, shownNinja.Skip(40).Take(20).Distinct().Count());
        Assert.All(x.Skip(62), v => Assert.Equal(4.5f, v));
    }

    [Fact]
    public void StageSetUpPlacesTheStageAndShowsTheSavedBest() {
        PlayerPrefs.SetInt("HighScore1st", 25);
        Stage(1);
        Assert.Equal(3, Find("FadeObjects").transform.Cast<Transform>().Count());
        List<GameObject> clouds = Engine.Objects.Where(o => o.tag == "Cloud").ToList();
        Assert.NotEmpty(clouds);
        Assert.All(clouds, c => Assert.Same(Find("Sky").transform, c.transform.parent));
        // Poles stand six apart from -1 to 35; the player starts at -1.
        Assert.Equal(new float[] { -1, 5, 11, 17, 23, 29, 35 }, Engine.Objects.Where(o => o.tag == "UtilityPole").Select(o => o.transform.position.x));
        Assert.Equal(new float[] { 11, 23, 27, 30 }, All<Person>().Select(p => p.transform.position.x));
        // Three objects share the name Text, and TextOf reads the first of them, the hint.
        Assert.Equal(3, Engine.Objects.Count(o => o.name == "Text"));
        Assert.Equal("←電柱をタップして移動", TextOf("Text"));
        Assert.Empty(All<Bicycle>());
        Assert.Equal(40, Find("GoalBuilding").transform.position.x);
        // The stored 25 shows as 250, by the same ten-times rule as the title.
        Assert.Equal("250", TextOf("HighScore"));
    }

    [Fact]
    public void OpeningShowsTheLogoThenStartsThePlayerAndTheScroll() {
        Stage(1);
        Do("wait 1.2");
        Assert.True(Find("Logo").GetComponent<Text>().enabled);
        Assert.Equal("パトロール\nスタート！", TextOf("Logo"));
        // The camera holds at 5 while the logo shows; a second later the logo is gone and the
        // camera, moon and sky have moved right.
        Assert.Equal(5, Camera.main.transform.position.x);
        Do("wait 1");
        Assert.False(Find("Logo").GetComponent<Text>().enabled);
        Assert.True(Camera.main.transform.position.x > 5);
        Assert.True(Find("Moon").transform.position.x > 10);
        Assert.True(Find("Sky").transform.position.x > 0);
    }

    [Fact]
    public void TapOnAPoleWalksThePlayerThere() {
        Stage(1);
        Do("wait 2.2");
        Do("tap 5 0");
        Do("wait 2");
        Assert.Equal(5, PlayerX);
    }

    [Fact]
    public void TapsBeforeTheOpeningEndsOffAPoleOrAfterDetectionDoNothing() {
        Stage(1);
        // Too early: the opening has not ended.
        Do("tap 5 0");
        Do("wait 2.2");
        // Neither tap hits a pole: one is off in x, the other off in y.
        Do("tap 3 0");
        Do("tap 5 -3");
        Do("wait 1");
        Assert.Equal(-1, PlayerX);
        // By now the scroll has left the player behind the left edge and it has been found, so the
        // later tap is ignored.
        Do("wait 3");
        Do("tap 5 0");
        Do("wait 1");
        Assert.Equal(-1, PlayerX);
    }

    [Fact]
    public void ScoreGrowsWithThePlayersPlaceAndTheHighScoreFollowsABetterOne() {
        PlayerPrefs.SetInt("HighScore1st", 100);
        Stage(1);
        Do("wait 2.2");
        // The rate while standing at the start, to compare with the rate after moving forward.
        string standing = TextOf("AddScore");
        Do("tap 5 0");
        Do("wait 1.5");
        Assert.Equal("ゴールまで: 300 [m]", TextOf("ToGoal"));
        Assert.Matches(@"^\(\+\d+<size=16> 点 / 秒</size>\)$", TextOf("AddScore"));
        Assert.True(Rate(TextOf("AddScore")) > Rate(standing));
        // The stored 100 shows as 1,000; once the score passes it, the high score text tracks the
        // score.
        Assert.Equal("1,000", TextOf("HighScore"));
        Do("wait 2");
        Assert.True(int.Parse(TextOf("Score").Replace(",", "")) > 1000);
        Assert.Equal(TextOf("Score"), TextOf("HighScore"));
    }

    [Fact]
    public void CloudOverTheMoonHidesThePlayerAndDarkensTheScene() {
        Stage(1);
        Do("wait 2.2");
        Do("tap 5 0");
        Do("wait 2");
        GameObject houses = Find("FadeObjects").transform.Cast<Transform>().First().Find("Houses").gameObject;
        Assert.False(Player.Invisible);
        // By now a cloud covers the moon: the player is hidden, and both the houses and every
        // person's light are dimmed to 0.3 until the moon clears.
        Do("wait 1.5");
        Assert.True(Player.Invisible);
        Assert.Equal(0.3f, Brightness(houses.transform), 3);
        Assert.All(All<Person>(), p => Assert.Equal(0.3f, Brightness(Light(p)), 3));
        Do("wait 5");
        Assert.False(Player.Invisible);
        Assert.Equal(1, Brightness(houses.transform), 3);
    }

    [Fact]
    public void PersonsSleepThenPatrolWithTheirLightTheWayTheyWalk() {
        Stage(1);
        // The first person waits at 11 through the opening, then walks right with its light one
        // unit ahead. At 13 it turns back, and its light swings to one unit behind; the last
        // person stays at 30.
        Person first = All<Person>().First(), last = All<Person>().Last();
        Do("wait 1.2");
        Assert.Equal(11, first.transform.position.x);
        Do("wait 1.2");
        Assert.InRange(first.transform.position.x, 11.5f, 12.5f);
        Assert.Equal(first.transform.position.x + 1, Light(first).position.x, 3);
        Do("wait 1.5");
        Assert.Equal(13, first.transform.position.x);
        Do("tap 5 0");
        Do("wait 2");
        Assert.InRange(first.transform.position.x, 11.5f, 12.5f);
        Assert.Equal(first.transform.position.x - 1, Light(first).position.x, 3);
        Assert.Equal(30, last.transform.position.x);
    }

    [Fact]
    public void WalkingIntoALightIsFoundAndTheStageReloads() {
        Stage(2);
        Do("wait 2.2");
        Do("tap 11 0");
        Do("wait 2.5");
        float stoppedX = PlayerX;
        // The player is stopped short of 11 because a light found it.
        Assert.True(stoppedX < 11);
        Person found = All<Person>().Single(p => Marks(p).Any());
        // A light that keeps touching the player reports again on each frame.
        found.SetDetectedState();
        Assert.Equal(found.transform.position + new Vector3(0, 1, 0), Assert.Single(Marks(found)).transform.position);
        // The best is saved at once, and the shown value is ten times the stored one.
        Assert.Equal(PlayerPrefs.GetInt("HighScore2nd", 0) * 10, int.Parse(TextOf("HighScore").Replace(",", "")));
        Assert.True(PlayerPrefs.GetInt("HighScore2nd", 0) > 0);
        // The player stays put and the back button stays hidden. The stage then reloads, returning
        // the player to -1 and showing the button.
        Do("wait 0.5");
        Assert.Equal(stoppedX, PlayerX);
        Assert.False(BackShown);
        Do("wait 1.5");
        Assert.Equal(-1, PlayerX);
        Assert.True(BackShown);
    }

    [Fact]
    public void FallingBehindTheLeftEdgeIsFound() {
        Stage(1);
        Do("wait 6");
        // The scroll has carried the left edge of the view past -1, where the player still stands.
        Assert.True(Camera.main.ViewportToWorldPoint(Vector2.zero).x > -1);
        Assert.True(PlayerPrefs.GetInt("HighScore1st", 0) > 0);
        Assert.False(BackShown);
        Do("wait 2");
        Assert.True(BackShown);
        // After the reload, the camera is back at its start.
        Assert.Equal(5, Camera.main.transform.position.x);
    }

    [Fact]
    public void BicycleWarnsThenRidesLeftAndItsLightFindsThePlayerOnce() {
        Stage(3);
        Bicycle bicycle = All<Bicycle>().Single();
        float startX = bicycle.transform.position.x;
        // The bicycle starts three units beyond the right edge of the view, checked to one decimal
        // place.
        Assert.Equal(Camera.main.ViewportToWorldPoint(Vector2.one).x + 3, startX, 1);
        // The warning image shows until the bicycle sets off left, about 0.6 s in.
        Assert.True(Find("BicycleFlip").GetComponent<Image>().enabled);
        Do("wait 0.6");
        Assert.False(Find("BicycleFlip").GetComponent<Image>().enabled);
        Assert.True(bicycle.transform.position.x < startX);
        Do("wait 1.6");
        Do("tap 5 0");
        Do("wait 1.5");
        // The light keeps touching the player, yet only one mark appears.
        Assert.Single(Marks(bicycle));
        Assert.True(PlayerX < 5);
        Do("wait 2");
        Assert.True(BackShown);
    }

    [Fact]
    public void ReachingTheLastPoleAddsTheBonusAndPlaysTheGoal() {
        FinishStage1();
        string score = TextOf("Score");
        Do("wait 1");
        // The score text stays the same over a second of standing at 29.
        Assert.Equal(score, TextOf("Score"));
        Do("tap 35 0");
        Do("wait 2");
        int bonus = int.Parse(TextOf("Score").Replace(",", "")) - int.Parse(score.Replace(",", ""));
        // The bonus at the last pole is a positive multiple of 500, and the saved best is the new
        // score divided by ten.
        Assert.True(bonus > 0 && bonus % 500 == 0);
        Assert.Equal(PlayerPrefs.GetInt("HighScore1st", 0) * 10, int.Parse(TextOf("Score").Replace(",", "")));
        // A detection after the goal changes nothing: the player still walks to the building at 40
        // and the end buttons appear.
        Game.PlayerDetected();
        Do("wait 4");
        Assert.Equal(40, PlayerX);
        Assert.True(Camera.main.transform.position.x >= 40);
        Assert.Equal("パトロール完了！", TextOf("Logo"));
        Assert.True(Find("RestartButton").activeSelf && Find("BackToTitleButton").activeSelf);
        Assert.False(BackShown);
    }

    [Fact]
    public void RestartReloadsTheStageAndBackToTitleShowsTheNewBest() {
        FinishStage1();
        Do("tap 35 0");
        Do("wait 6");
        // Restart reloads stage 1 with the player at -1; Back then returns to the title, whose
        // list shows the best the stage displayed.
        Do("press Restart");
        Do("wait 2.1");
        Assert.Equal(-1, PlayerX);
        Assert.True(BackShown);
        Do("press Back");
        Assert.Contains("Stage1HighScore: High Score: " + TextOf("HighScore"), Do("wait 1.1"));

        Stage(2);
        // Stage 2 is mid-play, so Restart is not on screen and the command only reports that.
        Assert.Contains("no button Restart is shown", Do("press Restart"));
        Do("escape");
        Do("wait 1.1");
        Assert.Equal("Scenes/StageSelect", Scene);
    }

    [Fact]
    public void PeepingShiftsAndTiltsThePlayerButNotAfterTheGoal() {
        Stage(1);
        Do("wait 1");
        // A peep moves the player to -0.83 and tilts it -25° about z; the z parts of the rotations
        // are compared.
        Player.PeepIndex(1);
        Do("wait 0.1");
        Assert.Equal(-0.83f, PlayerX, 3);
        Quaternion tilt = Quaternion.AngleAxis(-25, Vector3.forward);
        Assert.Equal(tilt.z, Player.transform.rotation.z, 3);
        // Once at the goal, a peep leaves both the position and the tilt unchanged.
        Player.Goaled = true;
        Player.PeepIndex(0);
        Assert.Equal(-0.83f, PlayerX, 3);
        Assert.Equal(tilt.z, Player.transform.rotation.z, 3);
    }

    [Fact]
    public void ClearedLightsStayLitUnderCloudCover() {
        Stage(1);
        Do("wait 2.2");
        // After this call the persons' lights stay at full brightness even while the cloud hides
        // the player.
        Game.ClearFlashrights();
        Do("tap 5 0");
        Do("wait 3.5");
        Assert.True(Player.Invisible);
        Assert.All(All<Person>(), p => Assert.Equal(1, Brightness(Light(p))));
    }
}
