/*
 * Drives one player from Rewired input. Update reads the axes and buttons and sets the attack,
 * throw and dodge flags. FixedUpdate turns those flags into movement and animation, with attacking
 * taking precedence over dodging, then walking, then standing. Holding the sword, handed over
 * through GetSword, drains health over time, while health otherwise regenerates once damage stops.
 * Damage clamps health at 0 and Heal caps it at maxHeatlh, and both mirror it on the slider.
 * Reaching zero drops the sword, marks the player dead and raises PlayerKilled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PlayerCharacter : MonoBehaviour
{
    private Rigidbody2D rigidbody;
    private Animator animator;
    private SwordHand swordHand;

    /// <summary>
    /// Looked up by playerId in Start; all input is read through it.
    /// </summary>
    private Rewired.Player player;

    
    private Vector2 moveDir;
    private Vector2 faceDir;

    /// <summary>
    /// Four-way facing used to pick animation clips: 0 right, 1 up, 2 left, 3 down.
    /// </summary>
    private int faceDirInt;
    /// <summary>
    /// lastDamageTime gates regeneration; the other timestamps drive cooldowns and timed states
    /// compared against Time.time.
    /// </summary>
    private float lastDamageTime;
    private float lastHealingTime;
    private float lastBurnTime;
    private float lastDodgeTime;
    private float lastAttackTime;
    private bool isMoving;
    /// <summary>
    /// Set by any damage and cleared only when Heal reaches maxHeatlh.
    /// </summary>
    private bool isHealing;
    private bool isThrowing;
    private bool isAttacking;
    private bool isDodging;
    private bool isHoldingSword;

    public int playerId;
    public int maxHeatlh = 100; 
    public int currentHealth; 
    public float moveSpeed = 5f;
    public float healingDelay = 2f; 
    public int healingAmount = 10;
    public float healingFrequency = 1f;
    public int burnAmount = 1; 
    public float burningFrequency = 0.25f;
    public float dodgeSpeed = 10f;
    public float dodgeDuration = 0.25f;
    public float dodgeCooldown = 1f;
    public float attackDuration = 0.3333f;

    [Header("References")]
    public Transform swordHandAnchor;
    public Slider slider;
    public AudioSource DodgeSound;
    public AudioSource PlayerDeathSound;

    /// <summary>
    /// AgentMovement and SwordHand check this before acting on the player.
    /// </summary>
    public bool IsAlive { get; set; } 
    public bool IsMoving { get { return isMoving; } }
    public bool IsThrowing { get { return isThrowing; } }
    public bool IsAttacking { get { return isAttacking; } }
    public bool IsDodging { get { return isDodging; } }
    public bool IsHoldingSword { get { return isHoldingSword; } }

    public event EventHandler PlayerKilled;

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        faceDir = Vector2.right;

        currentHealth = maxHeatlh;

        IsAlive = true;
    }

    private void Start()
    {
        player = Rewired.ReInput.players.GetPlayer(playerId);
    }

    private void Update()
    {
        if (IsAlive)
        {
            moveDir = new Vector2(player.GetAxis("Horizontal"), player.GetAxis("Vertical"));
            isMoving = moveDir != Vector2.zero;

            // Facing freezes during a dodge, so the dash keeps its starting direction; zero input
            // keeps the last facing.
            if (isMoving && !isDodging)
            {
                faceDir = moveDir.normalized;
                SetFaceDirInt();
            }

            if (IsHoldingSword)
            {
                
                // A press during an attack restarts the attack timer.
                if (player.GetButtonDown("Attack"))
                {
                    lastAttackTime = Time.time;
                    isAttacking = true;
                    AttackAnimation();
                    swordHand.Attack();
                }

                // Reassigned every frame, so IsThrowing is true only on the frame the button goes
                // down.
                isThrowing = player.GetButtonDown("Throw");

                if (isThrowing)
                {
                    swordHand.Throw(faceDir);
                    isHoldingSword = false;
                }
            }

            else if (player.GetButtonDown("Attack") || player.GetButtonDown("Throw"))
            {
                if (Time.time > lastDodgeTime + dodgeCooldown)
                {
                    lastDodgeTime = Time.time;
                    isDodging = true;
                    if (DodgeSound != null)
                    {
                        DodgeSound.Play();
                    }
                    DodgeAnimation();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        // Clearing velocity every step keeps collisions from leaving the body drifting; all motion
        // comes from MovePosition.
        rigidbody.velocity = Vector2.zero;

        if (IsAlive)
        {
            // While attacking, the player stands still for attackDuration, then returns to the
            // standing clip.
            if (isAttacking)
            {
                if(Time.time > lastAttackTime + attackDuration)
                {
                    isAttacking = false;

                    StandAnimation();
                }
            }

            else if (isDodging) 
            {
                // Dashes along the frozen facing: with the defaults, 10 units/s for 0.25 s covers
                // about 2.5 units.
                rigidbody.MovePosition(transform.position + new Vector3(faceDir.x, faceDir.y, 0) * dodgeSpeed * Time.fixedDeltaTime);

                if (Time.time > lastDodgeTime + dodgeDuration)
                {
                    isDodging = false;

                    StandAnimation();
                }
            }

            else if (moveDir != Vector2.zero)
            {
                // moveDir is not normalised here, so speed scales with how far the axes are
                // pushed.
                rigidbody.MovePosition(transform.position + new Vector3(moveDir.x, moveDir.y, 0) * moveSpeed * Time.fixedDeltaTime);

                WalkAnimation();
            }

            else
                StandAnimation();




            // Holding the sword costs burnAmount every burningFrequency seconds: with the
            // defaults, 1 health per 0.25 s, a full 100 lasts about 25 s. Each burn resets
            // lastDamageTime, and healingDelay (2 s) exceeds that interval, so regeneration never
            // triggers while the sword is held.
            if (IsHoldingSword)
            {
                if (Time.time > lastBurnTime + burningFrequency)
                {
                    lastBurnTime = Time.time;
                    Damage(burnAmount);
                }
            }

            if(isHealing)
            {
                // Regeneration needs healingDelay seconds since the last damage and
                // healingFrequency seconds since the last heal. With the defaults, that is 10
                // health about once per second, starting 2 s after the last hit.
                if (Time.time > lastDamageTime + healingDelay && Time.time > lastHealingTime + healingFrequency)
                {
                    lastHealingTime = Time.time;
                    Heal(healingAmount);
                }

            }
        }

    }

    /// <summary>
    /// Every hit, fatal or not, records its time and switches regeneration on.
    /// </summary>
    public void Damage(int amount)
    {
        lastDamageTime = Time.time;
        isHealing = true;

        currentHealth -= amount;
        
        if (currentHealth <= 0)
        {
            // On death, a held sword is thrown along the current facing so it returns to play.
            if (IsHoldingSword)
                swordHand.Throw(faceDir);
            
            currentHealth = 0;

            isHoldingSword = false;

            IsAlive = false;

            animator.Play("Death");

            if(PlayerDeathSound != null)
            {
                PlayerDeathSound.Play();
            }

            Debug.LogFormat("Player {0} killed!", playerId);
            // Listeners run after IsAlive is set false, so they see the player as dead.
            PlayerKilled?.Invoke(this, EventArgs.Empty);
            
        }

        // The slider takes a fraction of 100: 75 health sets 0.75.
        slider.value = currentHealth/100f;
    }

    /// <summary>
    /// Raises health by healingAmount; reaching maxHeatlh caps it and stops regeneration until the
    /// next damage.
    /// </summary>
    public void Heal(int amount)
    {
        currentHealth += healingAmount;

        if (currentHealth >= maxHeatlh)
        {
            currentHealth = maxHeatlh;
            isHealing = false;
        }

        slider.value = currentHealth/100f;

    }

    /// <summary>
    /// Called by SwordHand when it attaches; the stored reference receives the later Attack and
    /// Throw calls.
    /// </summary>
    public void GetSword(SwordHand swordHand)
    {
        this.swordHand = swordHand;
        isHoldingSword = true;
    }

    /// <summary>
    /// Maps faceDir to the nearest of four facings; ties favour horizontal, and zero components
    /// count as positive. Example: (0.7, 0.7) gives 0, right; (0.3, -0.9) gives 3, down.
    /// </summary>
    private void SetFaceDirInt()
    {
        if (Mathf.Abs(faceDir.x) >= Mathf.Abs(faceDir.y))
        {
            if (faceDir.x >= 0)
            {
                faceDirInt = 0;
            }

            else
            {
                faceDirInt = 2;
            }
        }

        else
        {
            if (faceDir.y >= 0)
            {
                faceDirInt = 1;
            }

            else
            {
                faceDirInt = 3;
            }
        }
    }

    private void StandAnimation()
    {
        switch (faceDirInt)
        {
            case 0:
                animator.Play("Stand Right");
                break;

            case 1:
                animator.Play("Stand Up");
                break;

            case 2:
                animator.Play("Stand Left");
                break;

            case 3:
                animator.Play("Stand Down");
                break;
        }

    }

    private void WalkAnimation()
    {
        switch (faceDirInt)
        {
            case 0:
                animator.Play("Walk Right");
                break;

            case 1:
                animator.Play("Walk Up");
                break;

            case 2:
                animator.Play("Walk Left");
                break;

            case 3:
                animator.Play("Walk Down");
                break;
        }

    }
    
    /// <summary>
    /// Up reuses Dodge Right and down reuses Dodge Left.
    /// </summary>
    private void DodgeAnimation()
    {
        switch (faceDirInt)
        {
            case 0:
                animator.Play("Dodge Right");
                break;

            case 1:
                animator.Play("Dodge Right");
                break;

            case 2:
                animator.Play("Dodge Left");
                break;

            case 3:
                animator.Play("Dodge Left");
                break;
        }

    }

    private void AttackAnimation()
    {
        switch (faceDirInt)
        {
            case 0:
                animator.Play("Attack Right");
                break;

            case 1:
                animator.Play("Attack Up");
                break;

            case 2:
                animator.Play("Attack Left");
                break;

            case 3:
                animator.Play("Attack Down");
                break;
        }

    }
}
