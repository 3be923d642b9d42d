// The "Game" scene, built in code with the game's scripts: what the engine would load from the
// scene file. The example registers it, and the tests build it through the same code.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameScene {
    // The parts of the scene last built that the example shows and the tests look at.
    public static PlayerCharacter[] Players;
    public static TutorialDirector Tutorial;
    public static WaveManager Waves;
    public static SwordHand Sword;
    public static CanvasGroup RestartGroup;
    public static Transform Crowd;

    public static void Register() {
        SceneManager.Register("Game", Build);
    }

    /// <summary>The restart button's click, which the UI passes on only while it is interactable.</summary>
    public static void ClickRestart() {
        if (RestartGroup.interactable) {
            RestartGroup.GetComponent<RestartButton>().RestartGame();
        }
    }

    static void Build() {
        var camera = Make("Main Camera", new Vector3(0, 0, -10));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographic = true;
        var tracking = camera.AddComponent<CameraTracking>();

        Make("Rewired Input Manager", Vector3.zero).AddComponent<Rewired.InputManager>();

        Players = new[] { MakePlayer(0, new Vector3(-2, 0, 0)), MakePlayer(1, new Vector3(2, 0, 0)) };
        tracking.targets = Players.Select(p => p.transform).ToArray();

        var canvas = Make("Canvas", Vector3.zero).transform;
        var hud = Make("HUD", Vector3.zero, canvas);
        var restart = Make("Restart Button", Vector3.zero, canvas);
        restart.AddComponent<RestartButton>();
        RestartGroup = restart.AddComponent<CanvasGroup>();

        var prefabs = Make("Prefabs", Vector3.zero);
        prefabs.SetActive(false);

        Waves = Make("Wave Manager", Vector3.zero).AddComponent<WaveManager>();
        Waves.WaveTxt = MakeText("Wave", hud.transform);
        Waves.ScoreTxt = MakeText("Score", hud.transform);
        Waves.restartButton = RestartGroup;
        Waves.TotalAgentsPerWaveCurve = new AnimationCurve(new Keyframe(1, 3), new Keyframe(10, 30));
        Waves.MaxAgentsExistingPerWaveCurve = new AnimationCurve(new Keyframe(1, 2), new Keyframe(10, 11));
        Waves.CrowdAgentPrefab = MakeRat(prefabs.transform);
        Waves.CrowdParent = Crowd = Make("Crowd", Vector3.zero).transform;
        Waves.GibsParent = Make("Gibs", Vector3.zero).transform;
        Waves.SpawnLocations = new[] { new Vector3(-12, -12, 0), new Vector3(-12, 12, 0), new Vector3(12, -12, 0), new Vector3(12, 12, 0) }
            .Select((position, i) => Make("Spawn " + i, position).transform).ToArray();
        Waves.PlayersToFollow = Players;

        var stone = Make("Sword In Stone", new Vector3(0, 3, 0));
        stone.AddComponent<BoxCollider2D>().isTrigger = true;
        var swordInStone = stone.AddComponent<SwordInStone>();
        swordInStone.SwordTransform = stone.transform;

        var sword = Make("Sword", stone.transform.position);
        var swordBox = sword.AddComponent<BoxCollider2D>();
        swordBox.isTrigger = true;
        swordBox.size = new Vector2(1, 1.5f);
        sword.AddComponent<SpriteRenderer>();
        Sword = sword.AddComponent<SwordHand>();
        Sword.AttackSound = sword.AddComponent<AudioSource>();
        Sword.ThrowSound = sword.AddComponent<AudioSource>();
        sword.AddComponent<AgentKiller>().WaveManager = Waves;
        swordInStone.ActualSword = sword.transform;

        var director = Make("Tutorial Director", Vector3.zero);
        Tutorial = director.AddComponent<TutorialDirector>();
        Tutorial.Players = Players;
        Tutorial.HowToMoveUI = MakePanel("How To Move", canvas);
        Tutorial.HowToDodgeUI = MakePanel("How To Dodge", canvas);
        Tutorial.HowToSwordUI = MakePanel("How To Sword", canvas);
        Tutorial.SwordInStone = swordInStone;
        Tutorial.WaveManager = Waves;
        Tutorial.HUD = hud;
        Tutorial.Ambience = director.AddComponent<AudioSource>();
        Tutorial.Ambience.Play();
        Tutorial.MainMusic = director.AddComponent<AudioSource>();
        Tutorial.SwordLoreUI = MakePanel("Sword Lore", canvas);
        MakeText("Sword Lore Text", Tutorial.SwordLoreUI.transform);
        Tutorial.RatLoreUI = MakePanel("Rat Lore", canvas);
        MakeText("Rat Lore Text", Tutorial.RatLoreUI.transform);
        Tutorial.SwordLore = new[] { "A sword waits in the stone.", "It burns the hand that holds it." };
        Tutorial.RatLore = new[] { "The rats are coming." };
    }

    static PlayerCharacter MakePlayer(int id, Vector3 position) {
        var obj = Make("Player " + id, position);
        obj.tag = "Player";
        obj.AddComponent<Rigidbody2D>();
        obj.AddComponent<Animator>();
        obj.AddComponent<BoxCollider2D>();
        var player = obj.AddComponent<PlayerCharacter>();
        player.playerId = id;
        player.swordHandAnchor = Make("Sword Hand Anchor", position + new Vector3(0.6f, 0, 0), obj.transform).transform;
        var healthBar = Make("Health Bar", position + new Vector3(0, 1, 0), obj.transform);
        player.slider = healthBar.AddComponent<Slider>();
        player.slider.value = 1f;
        healthBar.AddComponent<Billboard>();
        player.DodgeSound = obj.AddComponent<AudioSource>();
        player.PlayerDeathSound = obj.AddComponent<AudioSource>();
        return player;
    }

    static GameObject MakeRat(Transform prefabs) {
        var rat = Make("Rat", Vector3.zero, prefabs);
        rat.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        var agent = rat.AddComponent<AgentMovement>();
        agent.AgentRigidbody = rat.AddComponent<Rigidbody2D>();
        agent.AgentAnimator = rat.AddComponent<Animator>();
        agent.AgentSprite = Make("Rat Sprite", Vector3.zero, rat.transform).AddComponent<SpriteRenderer>();
        agent.AttackSound = rat.AddComponent<AudioSource>();
        agent.GibsPrefab = Make("Rat Gibs", Vector3.zero, prefabs);
        agent.GibsPrefab.AddComponent<SpriteRenderer>();
        agent.AgentFadeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        agent.TimeBeforeDestroy = 1f;
        return rat;
    }

    static GameObject MakePanel(string name, Transform canvas) {
        var panel = Make(name, Vector3.zero, canvas);
        panel.SetActive(false);
        return panel;
    }

    static Text MakeText(string name, Transform parent) {
        return Make(name, Vector3.zero, parent).AddComponent<Text>();
    }

    static GameObject Make(string name, Vector3 position, Transform parent = null) {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        obj.transform.position = position;
        return obj;
    }
}
