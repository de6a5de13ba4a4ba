/*
 * Moves the player horizontally toward targetX at 4 units per second each frame. The animator's
 * direction parameter is set from the sign of the remaining distance. The animator stays frozen
 * until StartMoving, and StopMoving halts all further movement. While the player is moving and not
 * Invisible, overlapping a Person or Bicycle collider detects it.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    private Animator animator;
    private float targetX;
    private bool isStarted;
    /// <summary>
    /// Nothing shown clears this, so after StopMoving, UpdateAnimation returns at once on every
    /// frame.
    /// </summary>
    private bool isStopping;
    /// <summary>
    /// True only on frames where targetX is still unreached; OnTriggerStay2D reads it.
    /// </summary>
    private bool isMoving;

    private static readonly float MoveSpeed = 4;

    public bool Goaled { get; set; }
    public bool Invisible { get; set; }

    private void Start()
    {
        animator = GetComponent<Animator>();
        animator.speed = 0;
        targetX = transform.position.x;
        isStarted = false;
        isStopping = false;
        isMoving = false;
    }

    private void Update()
    {
        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        if (isStopping) return;

        transform.position = Vector2.MoveTowards(transform.position, new Vector2(targetX, transform.position.y), MoveSpeed * Time.deltaTime);
        // Measured after the step, so on the arrival frame diffX is 0 and the player counts as not
        // moving.
        float diffX = targetX - transform.position.x;

        int direction = 2;
        isMoving = true;
        if (diffX > 0)
        {
            direction = 6;
            // Clears any tilt left by PeepIndex as soon as the player walks.
            transform.rotation = Quaternion.identity;
        }
        else if (diffX < 0)
        {
            direction = 4;
            transform.rotation = Quaternion.identity;
        }
        else
        {
            isMoving = false;
        }
        // Until MoveTo is first called, the direction is always 6, even when idle.
        if (!isStarted) direction = 6;

        animator.SetInteger("direction", direction);
    }

    public void MoveTo(float x)
    {
        targetX = x;
        transform.rotation = Quaternion.identity;
        isStarted = true;
    }
    public void StartMoving()
    {
        animator.speed = 1;
    }

    public void StopMoving()
    {
        isStopping = true;
        isMoving = false;
        targetX = transform.position.x;
        animator.speed = 0;
    }

    public void PeepIndex(int index)
    {
        if (Goaled) return;

        float shiftX = 0.17f;
        Vector3 position = transform.position;
        position.x += shiftX;
        // Shifting targetX by the same 0.17 keeps diffX unchanged, so the nudge doesn't make the
        // player walk back.
        targetX += shiftX;
        transform.position = position;

        // Index 0 tilts -12.5 degrees and index 2 tilts -37.5 degrees.
        transform.rotation = Quaternion.Euler(0, 0, (index + 1) * (-12.5f));
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (isMoving && !Invisible)
        {
            // Checked on every physics step of overlap; Person.SetDetectedState ignores repeats.
            Person aperson = collision.GetComponentInParent<Person>();
            if(aperson != null)
            {
                aperson.SetDetectedState();
            }
            else
            {
                Bicycle bicycle = collision.GetComponentInParent<Bicycle>();
                bicycle.SetDetectedState();
            }
        }
    }
}
