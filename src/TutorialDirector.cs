/*
 * Runs a staged tutorial as one coroutine. Players start frozen, and the steps follow in a fixed
 * order: move, dodge, sword lore, sword use, rat lore. Each action step waits until every player
 * has done that action, and each lore step waits until all its lines have played. After the last
 * step it enables the wave spawner, the HUD and the main music. Update records each player's
 * actions every frame into per-player arrays, and the coroutine polls those arrays. A static flag
 * set at the very end makes a later run skip every staged step and go straight to the waves.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDirector : MonoBehaviour {

    /// <summary>
    /// Static, so it keeps its value when the scene is reloaded. It is set only when the coroutine
    /// reaches its end, so a tutorial cut off partway runs again from the start.
    /// </summary>
    private static bool s_tutorialHasRun = false;

    private Coroutine _tutorialRoutine;

    /// <summary>
    /// Progress of the current lore fade, from 0 toward 1. It is reset at the start of each
    /// showTextEffects call.
    /// </summary>
    private float _textEffectsFractionComplete;

    /// <summary>
    /// Per-player flags indexed like Players. Once a flag is true it stays true for the life of
    /// this instance.
    /// </summary>
    private bool[] _hasMoved;

    private bool _swordGiven;
    private bool[] _hasThrown;
    private bool[] _hasAttacked;

    private bool[] _hasDodged;

    private Text _swordLoreTxt;
    private Text _ratLoreTxt;

    [Header("Tutorial parts")]
    public PlayerCharacter[] Players;

    public GameObject HowToMoveUI;
    public GameObject HowToDodgeUI;
    public SwordInStone SwordInStone;
    public GameObject HowToSwordUI;

    public WaveManager WaveManager;

    public GameObject HUD;

    [Header("Sound")]
    public AudioSource Ambience;
    public AudioSource MainMusic;

    [Header("Lore Text")]
    public GameObject SwordLoreUI;
    public GameObject RatLoreUI;
    public string[] SwordLore;
    public string[] RatLore;

    [Header("Skipping")]
    public bool ShowMoveTutorial = true;
    public bool ShowDodgeTutorial = true;
    public bool ShowSwordLore = true;
    public bool ShowSwordTutorial = true;
    public bool ShowRatLore = true;

    public float TimeBeforeMove = 3f;
    public float TimeBeforeDodge = 3f;
    public float TimeBeforeSword = 3f;
    public float TimeBeforeFirstWave = 3f;

    public float TextShowDuration = 2f;
    public float TextEffectsDuration = 1.5f;
    public int TextMoveDistance = 10;

    void Awake() {
        Debug.Log("HEY " + s_tutorialHasRun);
        // Each array is sized to Players at Awake, and index i tracks Players[i].
        _hasMoved = new bool[Players.Length];
        _hasThrown = new bool[Players.Length];
        _hasAttacked = new bool[Players.Length];
        _hasDodged = new bool[Players.Length];

        for (int i = 0; i < Players.Length; ++i) {
            _hasMoved[i] = false;
            _hasThrown[i] = false;
            _hasAttacked[i] = false;
            _hasDodged[i] = false;
        }

        SwordInStone.SwordGiven += (sender, e) => {
            _swordGiven = true;
        };

        _swordLoreTxt = SwordLoreUI.GetComponentInChildren<Text>();
        _ratLoreTxt = RatLoreUI.GetComponentInChildren<Text>();

        // Deactivating the WaveManager object here keeps its Start, which begins wave one, from
        // running until the tutorial activates it.
        enablePlayerMovement(false);
        SwordInStone.gameObject.SetActive(false);
        WaveManager.gameObject.SetActive(false);
        HUD.SetActive(false);
    }

    void Start() {
        _tutorialRoutine = StartCoroutine(startTutorial());
    }

    /// <summary>
    /// The flags are only ever set to true, never cleared. An action done before its step is shown,
    /// such as a dodge during the move step, already counts when that step begins.
    /// </summary>
    void Update() {
        for (int i = 0; i < Players.Length; ++i) {
            if (Players[i].IsMoving) {
                _hasMoved[i] = true;
            }
            if (Players[i].IsThrowing) {
                _hasThrown[i] = true;
            }
            if (Players[i].IsAttacking) {
                _hasAttacked[i] = true;
            }
            if (Players[i].IsDodging) {
                _hasDodged[i] = true;
            }
        }
    }

    private IEnumerator startTutorial() {
        // On a repeat run the opening delay is skipped and movement is enabled at once.
        if (ShowMoveTutorial && !s_tutorialHasRun) {
            yield return new WaitForSeconds(TimeBeforeMove);
        }

        enablePlayerMovement(true);

        Debug.LogFormat("All can move!");

        if (ShowMoveTutorial && !s_tutorialHasRun) {
            HowToMoveUI.SetActive(true);

            // The check runs once per frame and exits when every entry is true. With an empty
            // Players array it passes after a single frame.
            bool allDone = false;
            while (!allDone) {
                allDone = true;
                for (int i = 0; i < Players.Length; ++i) {
                    if (!_hasMoved[i]) {
                        allDone = false;
                        break;
                    }
                }
                yield return null;
            }

            HowToMoveUI.SetActive(false);

            Debug.LogFormat("All have moved!");
        }

        if (ShowDodgeTutorial && !s_tutorialHasRun) {
            yield return new WaitForSeconds(TimeBeforeDodge);

            HowToDodgeUI.SetActive(true);

            bool allDone = false;
            while (!allDone) {
                allDone = true;
                for (int i = 0; i < Players.Length; ++i) {
                    if (!_hasDodged[i]) {
                        allDone = false;
                        break;
                    }
                }
                yield return null;
            }

            HowToDodgeUI.SetActive(false);

            Debug.LogFormat("All have dodged!");
        }
        if (ShowSwordLore && !s_tutorialHasRun) {
            yield return new WaitForSeconds(TimeBeforeSword);
            SwordLoreUI.SetActive(true);

            // Yielding the nested IEnumerator makes Unity run showTextEffects to completion before
            // the next lore line starts.
            for (int i = 0; i < SwordLore.Length; ++i) {
                yield return showTextEffects(_swordLoreTxt, SwordLore[i]);
            }

            SwordLoreUI.SetActive(false);
            Debug.LogFormat("Sword is shown!");
        }

        // The sword is activated whether or not the sword tutorial is shown.
        SwordInStone.gameObject.SetActive(true);
        if (ShowSwordTutorial && !s_tutorialHasRun) {
            yield return new WaitForSeconds(TimeBeforeDodge);

            HowToSwordUI.SetActive(true);

            bool allDone = false;
            while (!allDone) {
                allDone = true;
                for (int i = 0; i < Players.Length; ++i) {
                    // Every player must have both thrown and attacked, in either order.
                    if (!_hasThrown[i] || !_hasAttacked[i]) {
                        allDone = false;
                        break;
                    }
                }
                yield return null;
            }

            HowToSwordUI.SetActive(false);

            Debug.LogFormat("All have attacked/thrown!");
        }

        if (ShowRatLore && !s_tutorialHasRun) {
            yield return new WaitForSeconds(TimeBeforeFirstWave);
            RatLoreUI.SetActive(true);

            for (int i = 0; i < RatLore.Length; ++i) {
                yield return showTextEffects(_ratLoreTxt, RatLore[i]);
            }

            Debug.LogFormat("Waves are starting!");
            RatLoreUI.SetActive(false);
            
        }

        // Activating the WaveManager object runs its Start, which calls StartNextWave for wave 1.
        WaveManager.gameObject.SetActive(true);
        HUD.SetActive(true);
        Ambience.Stop();
        MainMusic.Play();

        _tutorialRoutine = null;
        s_tutorialHasRun = true;
    }

    void enablePlayerMovement(bool enable) {
        for (int i = 0; i < Players.Length; ++i) {
            Players[i].enabled = enable;
        }
    }

    /// <summary>
    /// Shows the text for TextShowDuration, then drifts it upward and fades it out. Afterwards it
    /// restores the original position and colour, so the same Text object can show the next line.
    /// </summary>
    IEnumerator showTextEffects(Text loreTxt, string text) {
        loreTxt.text = text;

        yield return new WaitForSeconds(TextShowDuration);
        _textEffectsFractionComplete = 0f;

        var origPos = loreTxt.rectTransform.anchoredPosition;
        var origColor = loreTxt.color;

        var pos = new Vector2(origPos.x, origPos.y);
        var color = new Color(origColor.r, origColor.g, origColor.b, origColor.a);

        while (_textEffectsFractionComplete < 1f) {

            // Each frame the fraction grows by deltaTime / TextEffectsDuration, and the movement
            // step scales with the fraction, so the drift speeds up. With the defaults at 60 fps
            // the fraction rises by about 0.011 per frame. The text moves about 0.07 units on the
            // first frame and about 6.7 units near the end.
            _textEffectsFractionComplete += Time.deltaTime / TextEffectsDuration;
            
            pos.y += TextMoveDistance / TextEffectsDuration * _textEffectsFractionComplete;
            color.a -= 1f / TextEffectsDuration * _textEffectsFractionComplete;

            loreTxt.color = color;
            loreTxt.rectTransform.anchoredPosition = pos;

            yield return null;
        }

        loreTxt.rectTransform.anchoredPosition = origPos;
        loreTxt.color = origColor;
    }
}
