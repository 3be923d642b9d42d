/*
 * Moves the sword between players. While held, it rides a player's anchor. Throw sends it flying
 * along a direction for throwDuration seconds. When the flight ends, it offers itself to any
 * living player overlapping it, then snaps to the centre of the world bounds if it landed outside
 * them. A landed, loose sword goes to a living player whose collider enters its trigger.
 */
using UnityEngine;

public class SwordHand : MonoBehaviour
{
    private Rigidbody2D rigidbody;
    private BoxCollider2D boxCollider;
    private SpriteRenderer handSpriteRenderer;
    /// <summary>
    /// Parent captured in Awake; a thrown sword is returned to it so it stops following the player.
    /// </summary>
    public Transform initialParent { get; set; }
    private float throwTime = 0;
    private bool isThrowing;
    private bool isHeld;


    public float throwSpeed = 20f;
    public float throwDuration = 1f;

    [Header("World Bounds")]
    public float MinX = -15f;
    public float MaxX = 15f;
    public float MinY = -15f;
    public float MaxY = 15f;

    [Header("Sounds")]
    public AudioSource AttackSound;
    public AudioSource ThrowSound;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D>();
        handSpriteRenderer = GetComponent<SpriteRenderer>();
        initialParent = transform.parent;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Flying and held swords ignore touches, so the thrower cannot catch it mid-flight.
        if (!isHeld && !isThrowing)
        {
            var playerCharacter = other.GetComponent<PlayerCharacter>();

            if (playerCharacter != null && playerCharacter.IsAlive)
            {
                GiveSword(playerCharacter);
            }
        }
    }

    private void FixedUpdate()
    {
        if (isThrowing)
        {
            // Moves along transform.up, which Throw set to the throw direction: with the defaults,
            // 20 units/s for 1 s covers about 20 units.
            transform.position += transform.up * throwSpeed * Time.fixedDeltaTime;

            if (Time.time > throwTime + throwDuration)
            {
                isThrowing = false;
                // The pickup check comes before the bounds reset, so a player standing at the
                // landing spot catches the sword there.
                CheckForPlayer();

                if (transform.position.x < MinX || transform.position.x > MaxX || transform.position.y < MinY || transform.position.y > MaxY)
                {
                    // With the default bounds of -15 to 15, the reset point is (0, 0).
                    float centerX = (MinX + MaxX) / 2;
                    float centerY = (MinY + MaxY) / 2;

                    transform.position = new Vector2(centerX, centerY);
                }

            }
        }
    }

    public void Attack()
    {
        if (AttackSound != null)
        {
            AttackSound.Play();
        }
    }

    public void Throw(Vector2 throwDir)
    {
        if (ThrowSound != null)
        {
            ThrowSound.Play();
        }

        transform.up = throwDir;
        isHeld = false;
        // Hidden while flying; GiveSword shows it again.
        handSpriteRenderer.enabled = false;
        transform.SetParent(initialParent);
        throwTime = Time.time;
        isThrowing = true;
        
    }

    private void CheckForPlayer()
    {
        // The overlap box matches the collider's size, rotated by the angle that turns local up
        // into transform.up: up of (1, 0) gives -90°.
        var results = Physics2D.OverlapBoxAll(boxCollider.transform.position, boxCollider.size, Mathf.Atan2(-transform.up.x, transform.up.y) * Mathf.Rad2Deg);
        foreach (var result in results) {
            // Once one player takes the sword, isHeld stops later results from claiming it.
            if (!isHeld)
            {
                var playerCharacter = result.GetComponent<PlayerCharacter>();

                if (playerCharacter != null && playerCharacter.IsAlive)
                {
                    GiveSword(playerCharacter);
                }
            }
        }


    }

    private void GiveSword(PlayerCharacter playerCharacter)
    {
        isHeld = true;
        handSpriteRenderer.enabled = true;
        transform.position = playerCharacter.swordHandAnchor.position;
        // Parenting makes the sword follow the anchor until the next Throw.
        transform.SetParent(playerCharacter.swordHandAnchor);
        playerCharacter.GetSword(this);
        transform.up = playerCharacter.transform.up;
    }

}
