/*
 * Runs a cyclist that starts 3 units past the right edge of the camera view and rides left to 3
 * units past the left edge. On spawn it registers its Flashlight child with the GameController and
 * shows the warning flip for half a second before moving. The first detection adds an emotion
 * marker and reports the player.
 */
using System.Collections;
using UnityEngine;

public class Bicycle : MonoBehaviour
{
    public GameController gameController;
    public GameObject detectEmotionPrefab;
    public float MoveSpeed = 4.0f;

    private enum State {
        ShowingFilp,
        Running,
    }
    private State state;
    private float targetX;
    private bool detect;

    public void Initialize(GameController gameController) {
        this.gameController = gameController;
        gameController.AddFlashlight(transform.Find("Flashlight").gameObject);

        detect = false;

        transform.position = new Vector3(
            Camera.main.ViewportToWorldPoint(Vector2.one).x + 3,
            -2.94f,
            0
        );
        targetX = Camera.main.ViewportToWorldPoint(Vector2.zero).x - 3;

        StartCoroutine(ShowFlip());
    }

    public IEnumerator ShowFlip() {
        state = State.ShowingFilp;
        gameController.ShowBicycleFlip();
        yield return new WaitForSeconds(0.5f);
        gameController.HideBicycleFlip();
        state = State.Running;
    }

    void Update() {
        switch (state) {
        case State.ShowingFilp:
            break;

        case State.Running:
            // MoveTowards keeps y fixed and stops exactly at targetX, which is computed once at
            // spawn and does not follow later camera scrolling.
            transform.position = Vector2.MoveTowards(transform.position, new Vector2(targetX, transform.position.y), MoveSpeed * Time.deltaTime);
            break;
        }
    }

    public void SetDetectedState() {
        // Repeated hits from the light report only once.
        if (detect)
            return;

        Instantiate(detectEmotionPrefab, transform.position + new Vector3(0.0f, 1.15f, 0.0f), Quaternion.identity, transform);
        gameController.PlayerDetected();
        detect = true;
    }
}
