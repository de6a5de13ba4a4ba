/*
 * The start: does the host's part that the engine does for the game. It builds the two scenes in
 * code, as the scene files would, loads the title and runs the frames, and reads typed commands,
 * one a line:
 *   wait S        run S seconds of frames
 *   tap X Y       a mouse click where the camera shows the world point (X, Y)
 *   escape        press Escape
 *   press NAME    press a shown button: Stage1, Stage2, Stage3, Restart, BackToTitle or Back
 * After each command it prints what the screen shows. Art is left out: objects are blank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// One font object, given to every Text that NewText makes.
    /// </summary>
    static readonly Font font = new Font();
    /// <summary>
    /// Maps a command name to the object whose active state decides whether the button counts as
    /// shown, and to the handler that pressing it calls; each scene builder clears and refills it,
    /// so only the loaded scene's buttons can be pressed.
    /// </summary>
    static readonly Dictionary<string, (GameObject shown, Action press)> buttons = new Dictionary<string, (GameObject, Action)>();

    public static void Main() {
        Run(Console.In, Console.Out);
    }

    /// <summary>
    /// Builders are registered before Load, which looks them up by name; quit is reset so a second
    /// Run starts over; one frame runs before the first Show so every Start has set its texts; the
    /// loop ends at the end of input or once a frame sets Engine.quit.
    /// </summary>
    public static void Run(TextReader input, TextWriter output) {
        Engine.scenes["Scenes/StageSelect"] = BuildStageSelect;
        Engine.scenes["Scenes/PlayStage"] = BuildPlayStage;
        Engine.quit = false;
        Engine.Load("Scenes/StageSelect");
        Engine.Frame();
        Show(output);
        string line;
        while (!Engine.quit && (line = input.ReadLine()) != null) {
            Command(line, output);
        }
    }

    public static void Command(string line, TextWriter output) {
        // Empty words are dropped, so extra spaces are harmless; an empty line gives null from
        // FirstOrDefault and falls to the usage line, while a missing or unparsable number throws
        // from words[1] or float.Parse.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault()) {
        case "wait":
            // The seconds become a frame count at the fixed step: "wait 1.5" gives 1.5 / 0.02 = 75
            // frames, and the loop stops early if a frame sets quit.
            for (int i = 0; i < Math.Round(float.Parse(words[1]) / Time.deltaTime) && !Engine.quit; i++) Engine.Frame();
            break;
        case "tap":
            // The world point is turned into screen pixels through the main camera, so the game's
            // own screen-to-world call maps it back; the title scene has no main camera, so there
            // a tap only runs a frame.
            if (Camera.main != null) {
                Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0));
                // Button 0 is the left mouse button; like every input set here, it lasts one
                // frame, because Engine.Frame clears Input at its end.
                Input.mouseButtonDown = 0;
            }
            Engine.Frame();
            break;
        case "escape":
            Input.keyDown = KeyCode.Escape;
            Engine.Frame();
            break;
        case "press":
            // A hidden button cannot be pressed, just as on screen; the handler runs at once,
            // outside any frame, and the frame after it lets its effects, such as a scene load,
            // take place.
            if (buttons.TryGetValue(words[1], out var button) && button.shown.activeInHierarchy) button.press();
            else output.WriteLine("no button " + words[1] + " is shown");
            Engine.Frame();
            break;
        default:
            output.WriteLine("commands: wait S | tap X Y | escape | press NAME");
            // An unknown command prints the usage and returns before Show, so nothing else is
            // printed.
            return;
        }
        Show(output);
    }

    /// <summary>
    /// Prints the scene name and time (frames times 0.02), then each active object with an enabled,
    /// non-empty Text, with newlines escaped so each stays on one line; objects taken out with
    /// Engine.Prefab are not listed.
    /// </summary>
    static void Show(TextWriter output) {
        output.WriteLine($"[{SceneManager.GetActiveScene().name}] time {Time.time:0.00}");
        foreach (GameObject obj in Engine.Objects.Where(o => o.activeInHierarchy)) {
            Text text = obj.GetComponent<Text>();
            if (text != null && text.enabled && text.text != "") output.WriteLine($"  {obj.name}: {text.text.Replace("\n", "\\n")}");
        }
        output.WriteLine("  buttons: " + string.Join(", ", buttons.Where(b => b.Value.shown.activeInHierarchy).Select(b => b.Key)));
        GameObject player = Engine.Objects.FirstOrDefault(o => o.GetComponent<Player>() != null);
        // The camera read here is the one tagged MainCamera, built with the player by
        // BuildPlayStage.
        if (player != null) output.WriteLine($"  player x {player.transform.position.x:0.00}, camera x {Camera.main.transform.position.x:0.00}");
    }

    /// <summary>
    /// Wires the title scene by assigning fields, as a scene file's references would.
    /// </summary>
    static void BuildStageSelect() {
        buttons.Clear();
        var select = new GameObject("StageSelect").AddComponent<StageSelect>();
        select.highScoreHolder = new GameObject("HighScoreHolder").AddComponent<HighScoreHolder>();
        select.fade = FadeObject();
        select.totalScoreText = NewText("TotalScore");
        select.highScoreTexts = new[] { NewText("Stage1HighScore"), NewText("Stage2HighScore"), NewText("Stage3HighScore") };
        // Button objects carry no component: being active is all that makes them count as shown.
        buttons["Stage1"] = (new GameObject("Stage1"), select.Stage1Pressed);
        buttons["Stage2"] = (new GameObject("Stage2"), select.Stage2Pressed);
        buttons["Stage3"] = (new GameObject("Stage3"), select.Stage3Pressed);
        var doll = new GameObject("PaperDoll").AddComponent<PaperDoll>();
        // Figure takes each figure out of the running scene, so it only serves as an original to
        // copy.
        doll.NinjaPrefab = Figure("Ninja");
        doll.PharmacistPrefab = Figure("Pharmacist");
    }

    static void BuildPlayStage() {
        buttons.Clear();
        // The tag is what lets Camera.main, and so the tap command and Show, find this camera.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(5, 0, -10);
        var game = new GameObject("GameController").AddComponent<GameController>();
        game.mainCamera = camera.AddComponent<Camera>();
        game.canvas = new GameObject("Canvas").AddComponent<Canvas>();
        game.highScoreHolder = new GameObject("HighScoreHolder").AddComponent<HighScoreHolder>();
        game.fadeObjects = new GameObject("FadeObjects");
        game.backgroundPrefab = new GameObject("Background");
        // Both sprites are attached before Engine.Prefab, which goes through the children, so they
        // leave the scene with their parent.
        Sprite("Houses", 0, 0, game.backgroundPrefab);
        Sprite("Road", 0, -5, game.backgroundPrefab);
        Engine.Prefab(game.backgroundPrefab);
        game.GoalBuildingPrefab = new GameObject("GoalBuilding");
        game.moon = new GameObject("Moon");
        game.moon.transform.position = new Vector3(10, 3.75f, 0);
        game.sky = new GameObject("Sky");
        // Box returns the object it was given, so it can be tagged, boxed and made a prefab in one
        // line; these boxes are not triggers.
        game.cloudPrefab = Engine.Prefab(Box(new GameObject("Cloud") { tag = "Cloud" }, 2, 1, false));
        game.utilityPolePrefab = Engine.Prefab(Box(new GameObject("UtilityPole") { tag = "UtilityPole" }, 0.5f, 3, false));

        // The player's box is a trigger: overlaps are only reported when at least one side of a
        // pair is a trigger.
        game.player = Box(new GameObject("Player"), 0.5f, 1, true);
        game.player.transform.position = new Vector3(-1, -3.65f, 0);
        game.player.AddComponent<Player>();
        game.player.AddComponent<Animator>();

        // One emotion prefab is shared by the person and the bicycle.
        GameObject detected = Engine.Prefab(Sprite("DetectEmotion", 0, 0, null));
        var person = Engine.Prefab(new GameObject("Person")).AddComponent<Person>();
        person.gameObject.AddComponent<Animator>();
        person.flashlightPrefab = Engine.Prefab(Box(Sprite("Flashlight", 0, 0, null), 2, 1, true));
        person.detectEmotionPrefab = detected;
        game.PersonPrefab = person.gameObject;
        var bicycle = new GameObject("Bicycle").AddComponent<Bicycle>();
        // The flashlight is a child placed at (-1.5, -0.7) from the bicycle, with a 2 by 0.5
        // trigger box; making the bicycle a prefab takes it out of the scene as well.
        Box(Sprite("Flashlight", -1.5f, -0.7f, bicycle.gameObject), 2, 0.5f, true);
        bicycle.detectEmotionPrefab = detected;
        game.BicyclePrefab = Engine.Prefab(bicycle.gameObject);
        game.bicycleFlip = new GameObject("BicycleFlip").AddComponent<Image>();
        game.bicycleFlipImage = new GameObject("BicycleFlipImage").AddComponent<Image>();

        game.LogoBakcgroundPanel = new GameObject("LogoBackgroundPanel");
        game.LogoText = NewText("Logo");
        game.HighScoreValueText = NewText("HighScore");
        game.ScoreValueText = NewText("Score");
        game.AddScoreValueText = NewText("AddScore");
        game.ToGoalValueText = NewText("ToGoal");
        game.RestartButton = new GameObject("RestartButton");
        game.BackToTitleButton = new GameObject("BackToTitleButton");
        game.backButton = new GameObject("BackButton");
        buttons["Restart"] = (game.RestartButton, game.RestartButtonPressed);
        buttons["BackToTitle"] = (game.BackToTitleButton, game.BackToTitleButtonPressed);
        // Back and BackToTitle run the same handler.
        buttons["Back"] = (game.backButton, game.BackToTitleButtonPressed);
        game.fade = FadeObject();
    }

    // A cutout fade over the screen: the serialized fields that a scene file would set.
    static Fade FadeObject() {
        var fade = new GameObject("Fade").AddComponent<Fade>();
        // The FadeUI goes on the Fade's own object, because Fade finds it there with GetComponent.
        FadeUI ui = fade.gameObject.AddComponent<FadeUI>();
        foreach (var (field, value) in new (string, UnityEngine.Object)[] { ("mat", new Material()), ("rt", new RenderTexture()), ("texture", new Texture()) }) {
            // The fields are private, so they are set by reflection; if a name does not match a
            // field, GetField gives null and this line throws.
            typeof(FadeUI).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, value);
        }
        return fade;
    }

    static GameObject Figure(string name) {
        var figure = new GameObject(name);
        // The body sits at the figure's origin and the head one unit above it.
        Sprite("Body", 0, 0, figure);
        Sprite("Head", 0, 1, figure);
        return Engine.Prefab(figure);
    }

    static GameObject Sprite(string name, float x, float y, GameObject parent) {
        var sprite = new GameObject(name);
        sprite.AddComponent<SpriteRenderer>();
        // A null parent leaves the sprite at the top level.
        sprite.transform.parent = parent?.transform;
        // Set after parenting, so (x, y) is an offset from the parent; the parent setter keeps the
        // world position, and this line then replaces it.
        sprite.transform.localPosition = new Vector3(x, y, 0);
        return sprite;
    }

    static GameObject Box(GameObject obj, float width, float height, bool trigger) {
        // The box's size is in local units; the trigger flag decides whether its overlaps send
        // OnTriggerStay2D.
        Collider2D box = obj.AddComponent<Collider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return obj;
    }

    static Text NewText(string name) {
        Text text = new GameObject(name).AddComponent<Text>();
        text.font = font;
        return text;
    }
}
