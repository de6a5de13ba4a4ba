/*
 * Animates two figures as one doll: they always share position and rotation, and only one is
 * visible at a time. A state machine swings them in place SwingTimes times, then moves them to the
 * mirrored x while spinning about the vertical axis and swapping the visible figure at each half
 * turn. elapsedTime is the shared clock, and each phase resets it.
 */
using UnityEngine;

public class PaperDoll : MonoBehaviour {
    public GameObject NinjaPrefab;
    public GameObject PharmacistPrefab;
    public float MoveSeconds = 2;
    public float SwingSeconds = 1;
    public int SwingTimes = 4;

    private enum SwingState {
        InitializeSwing,
        Swing,
        ChangePosition,
    }

    private GameObject ninja;
    private GameObject pharmacist;
    private SwingState swingState;
    private bool showNinja;
    private bool changeStartedNinja;
    private int swingTimes;

    private float elapsedTime;
    private float swingTargetAngle;
    private float moveTargetX;
    private float baseY;

    private void Start() {
        ninja = Instantiate(NinjaPrefab);
        pharmacist = Instantiate(PharmacistPrefab);
        showNinja = true;
        swingTargetAngle = 6;
        baseY = -6.5f;

        moveTargetX = -4.5f;
        SetDollsPosition(new Vector3(moveTargetX, baseY, 0));

        swingState = SwingState.InitializeSwing;
    }

    private void Update() {
        elapsedTime += Time.deltaTime;

        switch(swingState) {
        case SwingState.InitializeSwing:
            swingTimes = 0;
            elapsedTime = 0;
            // Records the visible figure before the move, so the swaps in ChangePosition are
            // relative to it.
            changeStartedNinja = showNinja;
            swingState = SwingState.Swing;
            SwapCharacter();
            break;

        case SwingState.Swing:
            float t = elapsedTime / SwingSeconds;
            // Slerps from +angle to -angle over SwingSeconds; Slerp clamps t if the last frame
            // overshoots 1.
            Quaternion rotation = Quaternion.Slerp(Quaternion.AngleAxis(swingTargetAngle, Vector3.forward), Quaternion.AngleAxis(-swingTargetAngle, Vector3.forward), t);
            SetDollsRotation(rotation);

            if (elapsedTime >= SwingSeconds) {
                swingTargetAngle = -swingTargetAngle;
                elapsedTime = 0;
                swingTimes++;
            }

            // Checked after the count update, so the move starts on the frame the last swing ends.
            if (swingTimes >= SwingTimes) {
                swingState = SwingState.ChangePosition;
                // Mirrors the destination: -4.5 becomes 4.5, and back again on the next move.
                moveTargetX = -moveTargetX;
                elapsedTime = 0;
            }
            break;

        case SwingState.ChangePosition:
            t = elapsedTime / MoveSeconds;
            // The doll turns one and a half times over the move: t = 0.5 gives t2 = 0.75, an angle
            // of 270.
            float t2 = 1.5f * t % 1;
            Vector3 position = Vector3.Lerp(new Vector3(-moveTargetX, baseY, 0), new Vector3(moveTargetX, baseY, 0), t);
            float angle = 360 * t2;
            // Between 90 and 270 degrees a further 180 is added, so the figure faces the camera
            // again; 120 becomes 300.
            float angle2 = angle >= 90 && angle < 270 ? angle + 180 : angle;
            rotation = Quaternion.AngleAxis(angle2, Vector3.up);
            SetDollsPosition(position);
            SetDollsRotation(rotation);
            // The starting figure shows while the cosine is positive and the other one otherwise,
            // so each half turn swaps them.
            showNinja = Mathf.Cos(2 * Mathf.PI * t2) > 0 ? changeStartedNinja : !changeStartedNinja;
            SwapCharacter();

            if (elapsedTime >= MoveSeconds) {
                // Flips the side the next swing cycle starts from, so 6 becomes -6.
                swingTargetAngle = -swingTargetAngle;
                swingState = SwingState.InitializeSwing;
            }
            break;
        }
    }

    private void SwapCharacter() {
        foreach (Transform child in pharmacist.transform) {
            var renderer = child.GetComponent<SpriteRenderer>();
            renderer.enabled = !showNinja;
        }
        foreach (Transform child in ninja.transform) {
            var renderer = child.GetComponent<SpriteRenderer>();
            renderer.enabled = showNinja;
        }
    }

    private void SetDollsPosition(Vector3 position) {
        pharmacist.transform.position = position;
        ninja.transform.position = position;
    }

    private void SetDollsRotation(Quaternion rotation) {
        pharmacist.transform.rotation = rotation;
        ninja.transform.rotation = rotation;
    }
}
