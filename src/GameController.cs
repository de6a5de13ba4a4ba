/*
 * Runs one stage of the patrol. Start resets state, loads the saved best for StageNumber and
 * builds the stage; StartStage then fades in, shows the start logo, starts the player and scrolls
 * the camera, moon and sky. Each frame, HandleInput turns a tap on a pole into a player move, and
 * UpdateGameObjects checks for the goal, detection, bicycle spawns, cloud cover and score.
 * Detection or falling behind the left edge reloads the scene, and reaching the last pole plays
 * the goal sequence. Static fields keep the best scores, the stage number and the restart flag
 * across reloads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {
    public HighScoreHolder highScoreHolder;
    public Camera mainCamera;
    public Canvas canvas;
    public GameObject fadeObjects;
    public GameObject StartBuildingPrefab;
    public GameObject GoalBuildingPrefab;
    public GameObject backgroundPrefab;
    public GameObject moon;
    public GameObject sky;
    public GameObject cloudPrefab;
    public GameObject player;
    public GameObject utilityPolePrefab;
    public GameObject PersonPrefab;
    public GameObject BicyclePrefab;
    public Image bicycleFlip;
    public Image bicycleFlipImage;
    public Text LogoText;
    public GameObject LogoBakcgroundPanel;
    public Text HighScoreValueText;
    public Text ScoreValueText;
    public Text AddScoreValueText;
    public Text ToGoalValueText;
    public GameObject RestartButton;
    public GameObject BackToTitleButton;
    public GameObject backButton;
    public Fade fade;

    /// <summary>
    /// Upper bound for fadeSeconds; fadeSeconds / MaxFadeSeconds is the darkness ratio. Start also
    /// reuses the value as the opening scroll speed in units per second.
    /// </summary>
    private const float MaxFadeSeconds = 0.8f;

    private float scrollSpeed;
    private Player playerScript;
    /// <summary>
    /// Accumulated cloud-cover time, clamped to 0..MaxFadeSeconds; any value above zero makes the
    /// player invisible.
    /// </summary>
    private float fadeSeconds = 0.0f;
    /// <summary>
    /// X of the rightmost pole: reaching it is the goal, and the goal building is placed 5 units
    /// past it.
    /// </summary>
    private float lastPoleX;
    /// <summary>
    /// Non-null once the goal or restart sequence has begun, so each one starts only once per
    /// scene.
    /// </summary>
    private IEnumerator goalCoroutine = null;
    private IEnumerator restartCoroutine = null;
    private bool isDisabled = false;
    private bool isStarted = false;
    private bool isGoaled = false;
    private bool isDetected = false;
    private List<GameObject> flashlights;
    private float currentScore = 0;
    private int bicycleShowCount = 0;
    /// <summary>
    /// Player x thresholds at which a bicycle spawns, consumed from the front.
    /// </summary>
    private List<float> bicyclePlaceLines;
    /// <summary>
    /// Seconds spent after the last pole came into view; they reduce the goal bonus.
    /// </summary>
    private float elapsedAfterLastPole = 0;
    /// <summary>
    /// Static, so the best scores survive the scene reload that restarts use; indexed by stage
    /// 0..2.
    /// </summary>
    private static float[] highScore = { 0, 0, 0 };
    private static int stageNumber = 0;
    public static int StageNumber {
        get { return stageNumber; }
        set {
            stageNumber = value;
            // Choosing a stage clears the restart flag, so the back button stays hidden on the
            // first run of that stage.
            isRestarted = false;
        }
    }
    private static bool isRestarted = false;

    void Start() {
        flashlights = new List<GameObject>();
        playerScript = player.GetComponent<Player>();
        bicyclePlaceLines = new List<float>();

        isDisabled = false;
        isStarted = false;
        isGoaled = false;
        isDetected = false;
        fadeSeconds = 0.0f;
        goalCoroutine = null;
        scrollSpeed = MaxFadeSeconds;
        SetLogoEnabled(false);
        DisableButtons();
        backButton.SetActive(isRestarted);
        highScoreHolder.LoadHighScores();
        // Seeds the running best from PlayerPrefs, so UpdateHighScore compares against the saved
        // value.
        highScore[StageNumber] = highScoreHolder.HighScore(StageNumber);
        currentScore = 0;
        elapsedAfterLastPole = 0;
        UpdateHighScore();
        bicycleShowCount = 0;
        HideBicycleFlip();

        SetupStage(StageNumber);

        StartCoroutine(StartStage());
    }

    void SetupStage(int index) {
        PlaceBackground();
        if (index == 0)
            Setup1stStage();
        else if (index == 1)
            Setup2ndStage();
        else if (index == 2)
            Setup3rdStage();
        
        // Runs after the stage setup, so lastPoleX already holds the last pole; this moves the
        // object referenced by GoalBuildingPrefab itself.
        Vector3 pos = GoalBuildingPrefab.transform.position;
        pos.x = lastPoleX + 5;
        GoalBuildingPrefab.transform.position = pos;
    }

    void Setup1stStage() {
        PlaceClouds(12, new int[] { 4 });

        for (int i=0; i<7; i++) {
            // Poles stand at x = -1, 5, 11, ..., 35, which leaves lastPoleX at 35.
            int x = i * 6 - 1;
            PlaceUtilityPole(x);
            lastPoleX = x;
        }

        PlacePerson(11, 0);
        PlacePerson(23, 3);
        PlacePerson(27, 6);
        PlacePerson(30, 12);

        SetText(-0.4f, 1.5f, "←電柱をタップして移動");
        SetText(7.4f, 1.5f, "懐中電灯の光に\n当たらないように！");
        SetText(18f, 1.5f, "月が雲に\n隠れているときは\n見つかりません！");
    }

    void Setup2ndStage() {
        PlaceClouds(8, new int[] { 3, 2 });

        for (int i = 0; i < 7; i++) {
            int x = i * 6 - 1;
            PlaceUtilityPole(x);
            lastPoleX = x;
        }

        PlacePerson(5, 0.0f);
        PlacePerson(9, 3);
        PlacePerson(23, 6);
        PlacePerson(27, 9);
    }

    void Setup3rdStage() {
        PlaceClouds(8, new int[] { 3, 2 });

        for (int i = 0; i < 7; i++) {
            int x = i * 6 - 1;
            PlaceUtilityPole(x);
            lastPoleX = x;
        }

        // Must be added in ascending order, because UpdateGameObjects only checks the first entry.
        PlaceBicycleStartLine(-2);
        PlaceBicycleStartLine(12);
        PlaceBicycleStartLine(18);
        PlaceBicycleStartLine(25);

        PlacePerson(5, 2);
        PlacePerson(9, 3);
        PlacePerson(23, 6);
        PlacePerson(27, 9);
        PlacePerson(34, 0);
    }

    void SetText(float x, float y, string text) {
        GameObject obj = new GameObject("Text");
        obj.transform.parent = canvas.transform;
        obj.transform.position = new Vector3(x, y, 0);
        // The small scale fits the 400x100 text rect into world units, so the hint's lower-left
        // corner sits at (x, y) in the scene.
        obj.transform.localScale = new Vector3(0.025f, 0.025f, 0);
        var textObj = obj.AddComponent<Text>();
        RectTransform rt = textObj.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(400, 100);
        rt.pivot = new Vector2(0, 0);
        textObj.text = text;
        // Takes the first Font among the loaded resources; nothing here controls which one that
        // is.
        textObj.font = Resources.FindObjectsOfTypeAll<Font>()[0];
        textObj.alignment = TextAnchor.LowerLeft;
    }

    void PlaceBackground() {
        float x = 0;
        // Three background tiles 30 units apart (x = 0, 30, 60), parented to fadeObjects so that
        // FadeObjects darkens them.
        for (int i = 0; i < 3; i++) {
            var background = Instantiate(backgroundPrefab, new Vector3(x, 2.2f, 0), Quaternion.identity);
            background.transform.parent = fadeObjects.transform;
            x += 30;
        }
    }

    void PlaceClouds(int startPosition, int[] intervals) {
        // Starts one interval back so the first cloud lands on startPosition. Each step adds the
        // interval, places a cloud, then adds 3. For 8 with {3, 2}, clouds fall at 8, 13, 19, 24,
        // 30 and so on, and a whole pattern runs once x reaches 100.
        float pos = startPosition - intervals[0];
        while (pos < 100) {
            foreach (int interval in intervals) {
                pos += interval;
                PlaceCloud(pos);
                pos += 3;
            }
        }
    }

    void PlaceCloud(float x) {
        // Parented to sky, so clouds move with the sky's slower scroll.
        var cloud = Instantiate(cloudPrefab, new Vector3(x, 3.75f, 0), Quaternion.identity);
        cloud.transform.parent = sky.transform;
    }

    void PlaceUtilityPole(float x) {
        Instantiate(utilityPolePrefab, new Vector3(x, -0.75f, 0), Quaternion.identity);
    }

    void PlacePerson(float x, float firstSleepSeconds = 0.0f) {
        var personObj = Instantiate(PersonPrefab, new Vector3(x, -3.15f, 0), Quaternion.identity);
        var personScript = personObj.GetComponent<Person>();
        personScript.gameController = this;
        personScript.LeftPosition = x;
        personScript.FirstSleepSeconds = firstSleepSeconds;
    }

    void PlaceBicycleStartLine(float x) {
        bicyclePlaceLines.Add(x);
    }

    void PlaceBicycle() {
        var bicycle = Instantiate(BicyclePrefab);
        bicycle.GetComponent<Bicycle>().Initialize(this);
    }

    // シーン開始演出
    IEnumerator StartStage() {
        yield return fade.FadeIn(0f);
        yield return fade.FadeOut(1f);
        LogoText.text = "パトロール\nスタート！";
        SetLogoEnabled(true);
        yield return new WaitForSeconds(1f);
        SetLogoEnabled(false);
        // isStarted gates input and scoring, so nothing responds during the intro.
        isStarted = true;
        playerScript.StartMoving();
        // ScrollStage never ends; scrolling is halted by setting scrollSpeed to 0.
        yield return ScrollStage();
    }

    // 画面をスクロールしてステージ内を進行
    IEnumerator ScrollStage() {
        while (true) {
            Vector3 pos = mainCamera.transform.position;
            pos.x += scrollSpeed * Time.deltaTime;
            mainCamera.transform.position = pos;
            pos = moon.transform.position;
            pos.x += scrollSpeed * Time.deltaTime;
            moon.transform.position = pos;
            pos = sky.transform.position;
            // The sky and its clouds move 0.4 units/s slower than the camera and the moon, so the
            // clouds drift past the moon.
            pos.x += (scrollSpeed - 0.4f) * Time.deltaTime;
            sky.transform.position = pos;

            yield return null;
        }
    }

    void UpdateGameObjects() {
        float playerX = player.transform.position.x;

        // 街灯と街灯の間のパトロール成功

        if (playerX >= lastPoleX && goalCoroutine == null) {
            isGoaled = true;
            AddGoaledScore();
            SaveHighScore();
            goalCoroutine = PlayGoalScene();
            StartCoroutine(goalCoroutine);
        }

        // Starts the reload once, whichever path set isDetected.
        if (isDetected && restartCoroutine == null) {
            SaveHighScore();
            restartCoroutine = RestartScene();
            StartCoroutine(restartCoroutine);
        }
        
        // Only one bicycle spawns per frame, so lines crossed together spawn on consecutive
        // frames.
        if (bicyclePlaceLines.Count > 0 && playerX >= bicyclePlaceLines[0]) {
            PlaceBicycle();
            bicyclePlaceLines.RemoveAt(0);
        }

        float oldFadeSeconds = fadeSeconds;

        // 月が雲に覆われているとき透明化
        Collider2D col = Physics2D.OverlapPoint(moon.transform.position);
        if (col != null) {
            GameObject obj = col.gameObject;
            if (obj.tag == "Cloud") {
                fadeSeconds += Time.deltaTime;
            }
        }
        else {
            fadeSeconds -= Time.deltaTime;
        }
        // For example, 0.5 s of cover gives a fadeRatio of 1 - 0.5/0.8 = 0.375.
        fadeSeconds = Mathf.Min(MaxFadeSeconds, Mathf.Max(0, fadeSeconds));

        float fadeRatio = CalculateFadeAlpha();
        // Recolouring only on change avoids material writes on every frame while the scene is
        // fully lit or fully dark.
        if (fadeSeconds != oldFadeSeconds) {
            FadeObjects(fadeRatio);
        }
        playerScript.Invisible = fadeSeconds > 0;

        // カメラの画面右端のx座標取得
        float worldRight = Camera.main.ViewportToWorldPoint(Vector2.one).x;
        // カメラの画面左端のx座標取得
        float worldLeft = Camera.main.ViewportToWorldPoint(Vector2.zero).x;

        if (isDetected) {
            AddScoreValueText.text = string.Empty;
        }
        else if (isStarted) {
            // 最後の街灯が見えなくなるまでのスコア
            if (!ShownLastPole(worldRight)) {
                // The rate scales with the player's position across the view, from 0 at the left
                // edge to 100 per second at the right. At 75% across, a 0.02 s frame adds
                // 0.02*100*0.75 = 1.5.
                float addScore = Time.deltaTime * 100 * (playerX - worldLeft) / (worldRight - worldLeft);
                currentScore += addScore;
                UpdateCurrentScore();
                // Converts back to a per-second rate and truncates to a multiple of 10:
                // 1.5/(0.02*10) = 7.5, which becomes 7 and is shown as 70.
                AddScoreValueText.text = "(+" + ((int)(addScore / (Time.deltaTime * 10)) * 10).ToString() + "<size=16> 点 / 秒</size>)";
                UpdateHighScore();
            }
            // 最後の街頭が見えてからの操作の遅れ具合に合わせて減点
            else {
                // Once the last pole is visible, no points accrue, and this time is charged
                // against the goal bonus instead.
                elapsedAfterLastPole += Time.deltaTime;
            }
        }
        if (playerX < worldLeft) {
            SaveHighScore();
            isDetected = true;
            playerScript.StopMoving();
        }

        // The cast comes before the multiply, so the distance shows in steps of 10: 3.7 units left
        // shows as 30 m.
        ToGoalValueText.text = "ゴールまで: " + ((int)(lastPoleX - playerX) * 10).ToString() + " [m]";
    }

    // ゴール時に遅れのスコアを加算
    void AddGoaledScore() {
        // Gives 50 per whole second under 20: 4.5 s gives 50*(int)15.5 = 750. Past 20 s the bonus
        // becomes negative.
        currentScore += 50 * (int)(20 - elapsedAfterLastPole);
        UpdateCurrentScore();
        UpdateHighScore();
    }

    // プレイヤーの姿が消える具合を計算
    // 0.0が消えてる状態
    // 1.0が透明状態じゃない普通の見える状態
    float CalculateFadeAlpha() {
        return 1.0f - fadeSeconds / MaxFadeSeconds;
    }

    void SaveHighScore() {
        highScoreHolder.UpdateHighScore(StageNumber, (int)highScore[StageNumber]);
        highScoreHolder.Save();
    }

    void UpdateCurrentScore() {
        // The display is ten times the internal score, truncated first, so 12.7 shows as 120.
        ScoreValueText.text = ((int)currentScore * 10).ToString("N0");
    }

    void UpdateHighScore() {
        if (currentScore > highScore[StageNumber]) {
            highScore[StageNumber] = currentScore;
        }
        HighScoreValueText.text = ((int)highScore[StageNumber] * 10).ToString("N0");
    }

    // 最後の街灯が見えるか
    bool ShownLastPole(float worldRight) {
        return worldRight >= lastPoleX;
    }

    public void ClearFlashrights() {
        flashlights.Clear();
    }

    /// <summary>
    /// Applies the current darkness at once, so a light that spawns under cloud matches the rest.
    /// </summary>
    public void AddFlashlight(GameObject flashright) {
        flashlights.Add(flashright);
        float fadeRatio = CalculateFadeAlpha();
        FadeFlashlight(flashright, fadeRatio);
    }

    void FadeObjects(float fadeRatio) {
        foreach (Transform layer in fadeObjects.transform) {
            foreach (Transform child in layer) {
                var renderer = child.GetComponent<SpriteRenderer>();
                // Maps fadeRatio 1..0 to brightness 1.0..0.3, so the scene never goes fully black.
                // Each child of each layer under fadeObjects needs a SpriteRenderer.
                float brightness = 0.3f + fadeRatio * 0.7f;
                renderer.material.color = new Color(brightness, brightness, brightness);
            }
        }

        foreach (GameObject flashlight in flashlights) {
            FadeFlashlight(flashlight, fadeRatio);
        }
    }

    void FadeFlashlight(GameObject target, float fadeRatio) {
        var renderer = target.GetComponent<SpriteRenderer>();
        float brightness = 0.3f + fadeRatio * 0.7f;
        renderer.material.color = new Color(brightness, brightness, brightness);
    }

    void Update() {
        HandleInput();
        UpdateGameObjects();
    }

    // 入力された内容に応じた処理
    void HandleInput() {
        // isDisabled blocks further taps while the title fade runs.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer ) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                isDisabled = true;
                StartCoroutine(BackToTitle());
            }
        }

        if (!isStarted || isDetected || isDisabled)
            return;
        
        Vector3 clicked = ClickedPoint();

        // ClickedPoint returns z = -1 when nothing was tapped this frame; real points always have
        // z = 0.
        if (clicked.z < 0)
            return;

        Collider2D col = Physics2D.OverlapPoint(clicked);
        if (col != null) {
            GameObject obj = col.gameObject;
            if (obj.tag == "UtilityPole") {
                playerScript.MoveTo(obj.transform.position.x);
            }
        }
    }

    // 画面がクリック/タッチされた位置を取得
    Vector3 ClickedPoint() {
        // モバイルでタッチ中ならそのタッチの位置を取得
        if (Input.touchCount > 0) {
            Touch touch = Input.GetTouch(0);

            // タッチ開始直後
            if (touch.phase == TouchPhase.Began) {
                // Only the first touch counts, and only on the frame it began; while any touch is
                // down, the mouse is ignored.
                return ClickedWorldPoint(touch.position);
            }
        }
        // タッチしていないならマウス位置を取得、z = -1なら取得してないのを表す
        else {
            if (Input.GetMouseButtonDown(0)) {
                return ClickedWorldPoint(Input.mousePosition);
            }
        }

        return new Vector3(-1, -1, -1);
    }

    // スクリーン位置からワールド位置に変換
    Vector3 ClickedWorldPoint(Vector3 screenPoint ) {
        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(screenPoint);
        // Setting z to 0 puts the point on the 2D physics plane and marks it as a valid click.
        return new Vector3(worldPoint.x, worldPoint.y, 0);
    }

    // ゴールシーン演出
    IEnumerator PlayGoalScene() {
        AddScoreValueText.enabled = false;
        ToGoalValueText.enabled = false;

        // Speeds the camera to 4 units/s until it passes the goal building, then stops it.
        scrollSpeed = 4;

        float goalX = GoalBuildingPrefab.transform.position.x;

        // スクロールがビルの位置でストップ
        while (mainCamera.transform.position.x < goalX) {
            yield return null;
        }
        scrollSpeed = 0;
        yield return new WaitForSeconds(0.5f);

        playerScript.MoveTo(goalX);
        playerScript.Goaled = true;
        // Waits until the player's x reaches the building before showing the completion logo.
        while (player.transform.position.x < goalX) {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        LogoText.text = "パトロール完了！";
        SetLogoEnabled(true);

        yield return new WaitForSeconds(1f);

        RestartButton.SetActive(true);
        BackToTitleButton.SetActive(true);
    }

    // シーンリロード
    IEnumerator RestartScene() {
        // Set before the reload, so the rebuilt scene's Start shows the back button.
        isRestarted = true;
        scrollSpeed = 0;

        yield return new WaitForSeconds(1f);
        yield return fade.FadeIn(1f);

        // Reloading re-runs Start, while the static stage number, best scores and restart flag
        // carry over.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // プレイヤーが人に見つかった際の処理
    public void PlayerDetected() {
        // After the goal, detections are ignored, so a passing light cannot turn a finished run
        // into a restart.
        if (isGoaled)
            return;

        isDetected = true;
        playerScript.StopMoving();
    }

    // リトライボタンが押されたときの処理
    public void RestartButtonPressed() {
        DisableButtons();
        StartCoroutine(RestartScene());
    }

    // タイトルへ戻るボタンが押されたときの処理
    public void BackToTitleButtonPressed() {
        DisableButtons();
        StartCoroutine(BackToTitle());
    }

    // ボタンの無効化
    void DisableButtons() {
        RestartButton.SetActive(false);
        BackToTitleButton.SetActive(false);
    }

    // パトロール成功や失敗のテキストロゴの有効化/無効化
    void SetLogoEnabled(bool enable) {
        LogoText.enabled = enable;
        LogoBakcgroundPanel.SetActive(enable);
    }

    IEnumerator BackToTitle() {
        yield return fade.FadeIn(1f);
        SceneManager.LoadScene("Scenes/StageSelect");
    }

    public void ShowBicycleFlip() {
        bicycleFlip.enabled = true;
        bicycleFlipImage.enabled = true;
        // The counter lets overlapping bicycles share the flip, which hides only after each show
        // has been matched by a hide.
        bicycleShowCount++;
    }

    public void HideBicycleFlip() {
        // Start calls this at count zero; the guard keeps the count from going negative, and the
        // flip is still hidden.
        if (bicycleShowCount > 0)
            bicycleShowCount--;
        if (bicycleShowCount <= 0) {
            bicycleFlip.enabled = false;
            bicycleFlipImage.enabled = false;
        }
    }
}
