/*
 * Steers an agent toward the nearest living player along one of eight compass headings, damages
 * any player it is touching on a fixed cooldown, and plays a fade-out death once killed.
 * FixedUpdate asks getClosestTarget for a target and getBestDirection for a heading, then moves
 * the rigidbody. The collision callbacks maintain _attackedPlayers, which the attack coroutine
 * started in Start works through every AttackCooldown seconds. KillAgent stops that coroutine and
 * starts fadeAndDie. From then on the non-null _deathRoutine stops movement and makes IsDying
 * true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AgentMovement : MonoBehaviour {

    /// <summary>
    /// Diagonal components are 1/√2 (about 0.707), so every entry in s_directions has length 1 and
    /// the agent moves at Speed whichever way it heads.
    /// </summary>
    private static float s_invSqrt2 = 1.0f / Mathf.Sqrt(2.0f);
    /// <summary>
    /// Indices into s_directions, counter-clockwise from right in 45° steps; _currentDir holds one
    /// of these.
    /// </summary>
    private static int RIGHT = 0;
    private static int UP_RIGHT = 1;
    private static int UP = 2;
    private static int UP_LEFT = 3;
    private static int LEFT = 4;
    private static int DOWN_LEFT = 5;
    private static int DOWN = 6;
    private static int DOWN_RIGHT = 7;
    private static Vector2[] s_directions = new Vector2[] {
        Vector2.right,
        new Vector2(s_invSqrt2, s_invSqrt2),
        Vector2.up,
        new Vector2(-s_invSqrt2, s_invSqrt2),
        Vector2.left,
        new Vector2(-s_invSqrt2, -s_invSqrt2),
        Vector2.down,
        new Vector2(s_invSqrt2, -s_invSqrt2),
    };

    private Coroutine _deathRoutine;
    private Coroutine _attackRoutine;

    /// <summary>
    /// -1 matches no heading, so the first getBestDirection call never keeps a direction and always
    /// runs the angle search.
    /// </summary>
    private int _currentDir = -1;

    /// <summary>
    /// Living players this agent is in contact with; the collision callbacks add and remove them
    /// and attack prunes the dead ones.
    /// </summary>
    private IList<PlayerCharacter> _attackedPlayers = new List<PlayerCharacter>();

    /// <summary>
    /// Seconds since death began; also the x value passed to AgentFadeCurve.
    /// </summary>
    private float _deathTimeElapsed;
    
    public float Speed = 3.0f;

    public SpriteRenderer AgentSprite;
    public Rigidbody2D AgentRigidbody;
    public Animator AgentAnimator;

    [Header("Movement")]
    public PlayerCharacter[] PlayersToFollow;
    [Tooltip("This is the max-X of the area in which agents can move")]
    public float MaxMovementX = 30.0f;
    [Tooltip("This is the max-Y of the area in which agents can move")]
    public float MaxMovementY = 30.0f;
    [Tooltip("This is the min-X of the area in which agents can move")]
    public float MinMovementX = 0.0f;
    [Tooltip("This is the min-Y of the area in which agents can move")]
    public float MinMovementY = 0.0f;
    [Tooltip("Agents will not follow the closest target exactly; instead, they will follow a point offset from the target, where the offset distance is between zero and this value.")]
    public float MaxTargetOffset = 2.0f;
    [Tooltip("Agents will repeatedly adjust the random offset from the Target that they are following after this many seconds.")]
    public float TimeBetweenPathAdjusts = 2.0f;

    [Header("Attacking")]
    [Tooltip("If an object within the AttackCollider has this tag, then it will be damaged by 'AttackDamage' amount.")]
    public string EnemyTag = "Player";
    public int AttackDamage = 5;
    [Tooltip("This trigger is called on the AgentAnimator when it attacks")]
    public string AttackTrigger = "Attack";
    [Tooltip("This agent will wiat this many seconds before trying to attack again")]
    public float AttackCooldown = 1.0f;
    public AudioSource AttackSound;

    [Header("Effects")]
    [Tooltip("This trigger is called on the AgentAnimator when it is killed")]
    public string DeathTrigger = "Die";
    [Tooltip("These effects will be spawned at the agent's location upon death")]
    public GameObject GibsPrefab;
    [Tooltip("Gib effects will be parented to this Transform (so that they don't disappear when the agent's GameObject is destroyed)")]
    public Transform GibsParent;
    [Tooltip("X-axis is time, y-axis is sprite alpha")]
    public AnimationCurve AgentFadeCurve;
    [Tooltip("This many seconds will pass between the start of the agent's death animation and the destruction of the agent's GameObject.")]
    public float TimeBeforeDestroy;

    /// <summary>
    /// True from KillAgent onward; AgentKiller checks it so one agent is not killed twice.
    /// </summary>
    public bool IsDying { get { return _deathRoutine != null; } }

    /// <summary>
    /// Stopping the attack coroutine first keeps a dying agent from dealing damage. Assigning
    /// _deathRoutine makes IsDying true and freezes FixedUpdate.
    /// </summary>
    public void KillAgent() {
        StopCoroutine(_attackRoutine);
        AgentAnimator.SetTrigger(DeathTrigger);
        Instantiate(GibsPrefab, AgentRigidbody.position, Quaternion.identity, GibsParent);
        _deathRoutine = StartCoroutine(fadeAndDie());
    }

    private void Awake() {
        var boxCollider = GetComponent<Collider2D>();
    }

    /// <summary>
    /// Attacking runs as one coroutine for the agent's whole life; KillAgent uses this handle to
    /// stop it.
    /// </summary>
    private void Start() {
        _attackRoutine = StartCoroutine(attack());
    }

    private void FixedUpdate() {
        // A dying agent no longer moves.
        if (_deathRoutine != null) {
            return;
        }
        
        // With no living player, the agent targets its own position and stands still.
        var target = getClosestTarget() ?? transform;
        // Comparing against transform detects the no-target case and yields a zero step instead of
        // steering toward itself.
        var direction = target == transform ? Vector2.zero : getBestDirection(target.position);
        // Advances Speed units per second: with Speed 3 and a 0.02 s physics step, the agent moves
        // 0.06 units per tick.
        AgentRigidbody.MovePosition(AgentRigidbody.position + Speed * direction * Time.fixedDeltaTime);
    }

    private void OnCollisionEnter2D(Collision2D collision) {
        if (collision.gameObject.tag != EnemyTag) {
            return;
        }
        var playerCharacter = collision.gameObject.GetComponent<PlayerCharacter>();
        // Only players alive at the moment of contact are recorded; one that dies later is dropped
        // by attack.
        if (playerCharacter.IsAlive) {
            _attackedPlayers.Add(playerCharacter);
        }
    }

    private void OnCollisionExit2D(Collision2D collision) {
        if (collision.gameObject.tag != EnemyTag) {
            return;
        }
        var playerCharacter = collision.gameObject.GetComponent<PlayerCharacter>();
        // Removing a player that was never added, such as one already dead at contact, leaves the
        // list unchanged.
        _attackedPlayers.Remove(playerCharacter);
    }

    /// <summary>
    /// Linear scan that returns the transform of the nearest living player. It returns null when
    /// none is alive, and FixedUpdate turns that into standing still.
    /// </summary>
    private Transform getClosestTarget() {
        var closestDist = float.PositiveInfinity;
        PlayerCharacter closestTarget = null;
        for (var i = 0; i < PlayersToFollow.Length; ++i) {
            if (PlayersToFollow[i].IsAlive) {
                // Squared distance orders players the same as true distance without a square root;
                // the Vector3 difference converts to Vector2, dropping z.
                var dist = Vector2.SqrMagnitude(PlayersToFollow[i].transform.position - (Vector3)AgentRigidbody.position);
                // Strict less-than keeps the earlier array entry when two players are equally
                // close.
                if (dist < closestDist) {
                    closestDist = dist;
                    closestTarget = PlayersToFollow[i];
                }
            }
        }
        // Unity's object-to-bool test treats a destroyed component like null.
        return closestTarget ? closestTarget.transform : null;
    }

    /// <summary>
    /// Gets the closest direction we should move to get to the target.
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    private Vector2 getBestDirection(Vector2 target) {
        // what if we are in the bottom left quadrant relative to the target?
        // then if we are not moving down-left, or we are not moving left, or we are not moiving down
        // we want to calculate which of those three directions are best

        bool keepCurrentDir = false;

        // The current heading is kept while the target still lies strictly ahead on every axis
        // that heading moves along, so the agent does not flicker between neighbouring directions.
        // Example: heading RIGHT from (0, 0) toward (5, 3), it keeps going right until its x
        // passes 5, even though UP_RIGHT would aim closer.
        if (_currentDir == DOWN_LEFT) {
            if (AgentRigidbody.position.x > target.x) {
                if (AgentRigidbody.position.y > target.y) {
                    keepCurrentDir = true;
                }
            }
        }

        if (_currentDir == UP_LEFT) {
            if (AgentRigidbody.position.x > target.x) {
                if (AgentRigidbody.position.y < target.y) {
                    keepCurrentDir = true;
                }
            }
        }

        if (_currentDir == DOWN_RIGHT) {
            if (AgentRigidbody.position.x < target.x) {
                if (AgentRigidbody.position.y > target.y) {
                    keepCurrentDir = true;
                }
            }
        }

        if (_currentDir == UP_RIGHT) {
            if (AgentRigidbody.position.x < target.x) {
                if (AgentRigidbody.position.y < target.y) {
                    keepCurrentDir = true;
                }
            }
        }

        // Straight headings test one axis only: LEFT is kept while the target is anywhere to the
        // left, however far above or below.
        if (_currentDir == LEFT) {
            if (AgentRigidbody.position.x > target.x) {
                keepCurrentDir = true;
            }
        }

        if (_currentDir == RIGHT) {
            if (AgentRigidbody.position.x < target.x) {
                keepCurrentDir = true;
            }
        }

        if (_currentDir == DOWN) {
            if (AgentRigidbody.position.y > target.y) {
                keepCurrentDir = true;
            }
        }

        if (_currentDir == UP) {
            if (AgentRigidbody.position.y < target.y) {
                keepCurrentDir = true;
            }
        }

        if (keepCurrentDir) {
            return s_directions[_currentDir];
        }

        // Otherwise the heading with the smallest angle to the target wins. Example: a target
        // offset of (3, 1) gives about 18.4° for RIGHT and 26.6° for UP_RIGHT, so RIGHT is chosen.
        // Strict less-than gives ties to the lower index.
        var bestAngle = float.PositiveInfinity;
        var bestIdx = -1;
        var bestDir = Vector2.zero; 

        var vecToTarget = target - (Vector2)transform.position;
        for (var i = 0; i < s_directions.Length; ++i) {
            var angle = Vector2.Angle(vecToTarget, s_directions[i]);
            if (angle < bestAngle) {
                bestAngle = angle;
                bestDir = s_directions[i];
                bestIdx = i;
            }
        }

        // flip the sprite if we're going left    
        var flipVal = bestDir.x < 0 ? 180.0f : 0.0f;
        // Rotating 180° about the y axis mirrors the sprite. Straight up or down has x of 0 and
        // shows unflipped. The flip changes only when a new heading is chosen.
        AgentSprite.transform.localRotation = Quaternion.AngleAxis(flipVal, Vector2.up);

        // Stored so the next call can test whether to keep this heading.
        _currentDir = bestIdx;
        return bestDir;
    }

    /// <summary>
    /// Every AttackCooldown seconds, damages each living player in contact by AttackDamage, then
    /// plays the attack trigger and sound once for the whole batch.
    /// </summary>
    private IEnumerator attack() {
        while (true) {
            if (_attackedPlayers.Count > 0) {
                // Iterating backwards lets RemoveAt drop dead players without skipping the entry
                // that shifts into the freed slot.
                for (var i = _attackedPlayers.Count - 1; i >= 0; --i) {
                    if (_attackedPlayers[i].IsAlive) {
                        _attackedPlayers[i].Damage(AttackDamage);
                    }
                    else {
                        _attackedPlayers.RemoveAt(i);
                    }
                }
                // Fires whenever the list was non-empty at the check, even if every entry turned
                // out dead and was removed.
                AgentAnimator.SetTrigger(AttackTrigger);
                if (AttackSound != null) {
                    AttackSound.Play();
                }
            }
            // The full cooldown elapses whether or not anyone was hit, so a new contact can wait
            // up to AttackCooldown seconds for its first hit.
            yield return new WaitForSeconds(AttackCooldown);
        }
    }

    private IEnumerator fadeAndDie() {
        // Runs once per frame on Time.deltaTime, setting sprite alpha from AgentFadeCurve at the
        // elapsed seconds until TimeBeforeDestroy is reached.
        while(_deathTimeElapsed < TimeBeforeDestroy) {
            _deathTimeElapsed += Time.deltaTime;
            var spriteCol = AgentSprite.color;
            spriteCol = new Color(spriteCol.r, spriteCol.g, spriteCol.b, AgentFadeCurve.Evaluate(_deathTimeElapsed));
            AgentSprite.color = spriteCol;
            yield return null;
        }
        // Destroy takes effect at the end of the frame, so the reset below still runs.
        Destroy(gameObject);
        _deathRoutine = null;
    }

}
