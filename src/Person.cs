/*
 * A patrolling character walks back and forth between LeftPosition and LeftPosition + MoveLength,
 * and carries a flashlight object that flips to the side it faces. Start runs as a coroutine that
 * spawns the flashlight, registers it with gameController, then calls UpdateState forever. Each
 * UpdateState pass advances a small state machine by one step. SetDetectedState can be called from
 * outside at any time. It switches the machine into Detected, which no case ever leaves, and
 * freezes the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Person : MonoBehaviour
{
    /// <summary>
    /// Detected is terminal: no case in UpdateState assigns a different state once it is set.
    /// </summary>
    private enum State
    {
        FirstSleep,
        MovingRight,
        MovingLeft,
        StandingRight,
        StandingLeft,
        Detected,
    }

    public GameController gameController;
    public GameObject flashlightPrefab;
    public GameObject detectEmotionPrefab;
    
    private State state;
    private Animator animator;
    /// <summary>
    /// Set only by SetDetectedState and never cleared, so detection happens once per instance.
    /// </summary>
    private bool detect;
    private float leftPosition;
    private float targetX;
    private GameObject flashlight;

    public float FirstSleepSeconds { private get; set; }
    public float MoveLength { get; set; }
    public float MoveSpeed { get; set; }
    public float LeftPosition { get => leftPosition; set => leftPosition = value; }

    /// <summary>
    /// Each yield of a nested IEnumerator waits for that pass to finish before the next begins, so
    /// passes never overlap.
    /// </summary>
    private IEnumerator Start()
    {
        detect = false;
        MoveLength = 2.0f;
        MoveSpeed = 1.0f;
        state = State.FirstSleep;

        animator = GetComponent<Animator>();
        flashlight = Instantiate(flashlightPrefab, transform.position, Quaternion.identity, transform);
        // Faces the flashlight right, matching the first walk that leaves StandingLeft toward the
        // right.
        SetFlashlight(6);
        gameController.AddFlashlight(flashlight);

        while (true)
        {
            yield return UpdateState();
        }
    }

    private IEnumerator UpdateState()
    {
        // 発見された時点で新しい処理をしないように一旦待つ。
        if (detect) yield return new WaitForSeconds(1.0f);
        float StandingSeconds = 1.5f;

        switch (state)
        {
            case State.Detected:
                break;

            case State.FirstSleep:
                // FirstSleepSeconds is 0 if never assigned; StandingLeft then still waits its 1.5
                // seconds before the first walk.
                yield return new WaitForSeconds(FirstSleepSeconds);
                state = State.StandingLeft;
                break;

            case State.MovingLeft:
                // One MoveTowards step per frame; yield return null resumes next frame, so the
                // walk advances by MoveSpeed * deltaTime each frame.
                UpdatePosition();
                if (transform.position.x <= targetX)
                {
                    state = State.StandingLeft;
                    animator.SetInteger("direction", 1);
                }
                yield return null;
                break;

            case State.MovingRight:
                UpdatePosition();
                if (transform.position.x >= targetX)
                {
                    state = State.StandingRight;
                    animator.SetInteger("direction", 3);
                }
                yield return null;
                break;

            case State.StandingLeft:
                yield return new WaitForSeconds(StandingSeconds);
                // Detection may arrive during the wait above; without this check the Detected
                // state would be overwritten and the character would walk on.
                if (!detect)
                {
                    // For example, leftPosition 3 and MoveLength 2 give a walk right to x = 5,
                    // then back left to 3.
                    targetX = leftPosition + MoveLength;
                    state = State.MovingRight;
                    animator.SetInteger("direction", 6);
                    SetFlashlight(6);
                }
                break;

            case State.StandingRight:
                yield return new WaitForSeconds(StandingSeconds);
                if (!detect)
                {
                    targetX = LeftPosition;
                    state = State.MovingLeft;
                    animator.SetInteger("direction", 4);
                    SetFlashlight(4);
                }
                break;
        }
    }

    /// <summary>
    /// Direction 4 places the light 1 unit left and 0.55 below with x scale 1; every other value
    /// places it right and mirrors it with x scale -1.
    /// </summary>
    private void SetFlashlight(int direction)
    {
        if (direction == 4)
        {
            flashlight.transform.position = transform.position + new Vector3(-1.0f, -0.55f, 0.0f);
            flashlight.transform.localScale = new Vector3(1.0f, 0.5f, 1.0f);
        }
        else
        {
            flashlight.transform.position = transform.position + new Vector3(1.0f, -0.55f, 0.0f);
            flashlight.transform.localScale = new Vector3(-1.0f, 0.5f, 1.0f);
        }
    }

    private void UpdatePosition()
    {
        // MoveTowards never overshoots, so the x position reaches targetX exactly and the arrival
        // checks above fire.
        transform.position = Vector2.MoveTowards(transform.position, new Vector2(targetX, transform.position.y), MoveSpeed * Time.deltaTime);
    }

    public void SetDetectedState()
    {
        // Called every physics step while the player overlaps, so this guard keeps the emotion and
        // controller notice to one time each.
        if (detect) return;
        detect = true;
        state = State.Detected;
        AddDetectedEmotion();
        gameController.PlayerDetected();
        animator.speed = 0.0f;
    }

    private void AddDetectedEmotion()
    {
        // Parented one unit above, so the marker follows the character.
        Instantiate(detectEmotionPrefab, transform.position + new Vector3(0, 1, 0), Quaternion.identity, transform);
    }
}
