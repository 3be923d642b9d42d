/*
 * The tests play the "Game" scene through the stub engine one frame at a time. Load resets both
 * players' input axes, loads the scene at once and turns off the tutorial flags before the first
 * frame. After that, each test sets axes or presses buttons through Device and calls Step to run
 * frames. It then checks positions, animator states, sounds and HUD text. Step counts are frames,
 * so every timing asserted below is a number of frames. The engine, Device and the tutorial
 * director's static flag are shared by all tests, so the tests run one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is static: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    /// <summary>
    /// This runs once, before any test, so the "Game" builder is registered by the time Load asks
    /// SceneManager for it.
    /// </summary>
    static GameTests() {
        GameScene.Register();
    }

    /// <summary>Loads "Game" as the example does; unless asked, every tutorial step is skipped, so the waves start at once.</summary>
    static PlayerCharacter[] Load(bool tutorial = false) {
        // Both players' sticks are put at rest so that no test inherits an axis an earlier test
        // left set.
        foreach (var id in new[] { 0, 1 }) {
            Device.SetAxis(id, "Horizontal", 0);
            Device.SetAxis(id, "Vertical", 0);
        }
        // No frame is running here, so the stub SceneManager loads the scene at once and
        // GameScene's members are ready on the next line.
        SceneManager.LoadScene("Game");
        var director = GameScene.Tutorial;
        // The flags are set after the load but before the first frame is stepped. Passing
        // tutorial: true keeps every step.
        director.ShowMoveTutorial = director.ShowDodgeTutorial = director.ShowSwordLore = director.ShowSwordTutorial = director.ShowRatLore = tutorial;
        Step(1);
        return GameScene.Players;
    }

    static void Step(int frames) {
        for (var i = 0; i < frames; ++i) {
            Engine.Step();
        }
    }

    static void Put(Component c, float x, float y) => c.transform.position = new Vector3(x, y, 0);

    static string State(Component c) => c.GetComponent<Animator>().state;

    /// <summary>The player touches the sword in the stone.</summary>
    static void TakeSword(PlayerCharacter player) {
        // (0, 3) is where the tests expect the sword in the stone. Two frames are given for the
        // touch to take effect.
        Put(player, 0, 3);
        Step(2);
    }

    static AgentMovement Rat(int index) => GameScene.Crowd.GetChild(index).GetComponent<AgentMovement>();

    /// <summary>Every rat that is not dying is put on the sword.</summary>
    static void KillRats() {
        for (var i = 0; i < GameScene.Crowd.childCount; ++i) {
            // Rats whose trigger is already "Die" are left where they are. Only living rats are
            // moved onto the sword.
            if (Rat(i).AgentAnimator.trigger != "Die") {
                Rat(i).transform.position = GameScene.Sword.transform.position;
            }
        }
        // Two frames let the sword's contact with each moved rat register before the caller checks
        // the score.
        Step(2);
    }

    [Fact]
    public void Move_each_player_walks_with_its_own_axes_and_faces_that_way() {
        var p = Load();
        Device.SetAxis(0, "Horizontal", 1);
        Device.SetAxis(1, "Vertical", -1);
        // Player 1 moves only vertically, so its x stays at 2. That shows it starts at x = 2.
        Step(11);
        Assert.Equal(-1f, p[0].transform.position.x, 2);
        Assert.Equal(new Vector2(2, -1), (Vector2)p[1].transform.position);
        Assert.Equal("Walk Right", State(p[0]));
        Assert.Equal("Walk Down", State(p[1]));
        Device.SetAxis(1, "Vertical", 0);
        Step(2);
        Assert.Equal("Stand Down", State(p[1]));
    }

    [Fact]
    public void Dodge_dashes_the_facing_way_once_a_press() {
        var p = Load();
        // The 50 frames let the dodge cooldown run out first. The next test shows a second press
        // 20 frames after a dodge is refused, but one 51 frames after is accepted.
        Step(50);
        // Without the sword, "Attack" dodges, and in the next test "Throw" does too.
        Device.Press(0, "Attack");
        Step(1);
        Assert.True(p[0].IsDodging);
        Assert.True(p[0].DodgeSound.isPlaying);
        Assert.Equal("Dodge Right", State(p[0]));
        Step(20);
        Assert.False(p[0].IsDodging);
        // The dodge is over after 21 frames, and the player has moved right, the default facing.
        Assert.Equal(0.6f, p[0].transform.position.x, 2);
    }

    [Fact]
    public void Dodge_waits_for_its_cooldown() {
        var p = Load();
        Step(50);
        Device.Press(0, "Throw");
        Step(20);
        Device.Press(0, "Throw");
        Step(1);
        Assert.False(p[0].IsDodging);
        Step(30);
        Device.Press(0, "Throw");
        Step(1);
        Assert.True(p[0].IsDodging);
    }

    [Fact]
    public void Sword_from_the_stone_goes_to_the_players_hand_and_moves_with_it() {
        var p = Load();
        var given = false;
        GameScene.Tutorial.SwordInStone.SwordGiven += (sender, e) => given = true;
        TakeSword(p[0]);
        Assert.True(given);
        Assert.True(p[0].IsHoldingSword);
        Assert.False(GameScene.Tutorial.SwordInStone.gameObject.activeSelf);
        Device.SetAxis(0, "Vertical", -1);
        Step(10);
        Assert.Same(p[0].swordHandAnchor, GameScene.Sword.transform.parent);
        Assert.Equal((Vector2)p[0].swordHandAnchor.position, (Vector2)GameScene.Sword.transform.position);
    }

    [Fact]
    public void Sword_in_the_stone_ignores_a_dead_player() {
        var p = Load();
        p[0].Damage(100);
        TakeSword(p[0]);
        Assert.False(GameScene.Sword.gameObject.activeSelf);
        Assert.True(GameScene.Tutorial.SwordInStone.gameObject.activeSelf);
    }

    [Fact]
    public void Attack_swings_stands_still_and_the_sword_kills_rats() {
        var p = Load();
        TakeSword(p[0]);
        Device.SetAxis(0, "Horizontal", 1);
        Device.Press(0, "Attack");
        Step(12);
        // The stick is held right, yet x stays 0 through the swing. The check at 401 shows walking
        // resumes once the swing ends.
        Assert.Equal(0f, p[0].transform.position.x, 2);
        Assert.Equal("Attack Right", State(p[0]));
        Assert.True(GameScene.Sword.AttackSound.isPlaying);
        Step(10);
        Assert.True(p[0].transform.position.x > 0);
        var rat = Rat(0);
        KillRats();
        Assert.Equal("Die", rat.AgentAnimator.trigger);
        // A score of 2 means both rats of the first wave died on the sword.
        Assert.Equal("Score: 2", GameScene.Waves.ScoreTxt.text);
    }

    [Fact]
    public void Throw_flies_kills_on_its_way_lands_in_bounds_and_is_picked_up() {
        var p = Load();
        TakeSword(p[0]);
        Put(Rat(0), 8, 3);
        Device.Press(0, "Throw");
        Step(10);
        Assert.False(p[0].IsHoldingSword);
        Assert.True(GameScene.Sword.ThrowSound.isPlaying);
        // After 10 frames the sword is in flight, past the rat placed at x = 8's halfway point
        // along its path.
        Assert.Equal(4.2f, GameScene.Sword.transform.position.x, 1);
        Step(45);
        Assert.Equal("Score: 1", GameScene.Waves.ScoreTxt.text);
        // The rat on the flight path was killed (score 1), and the sword came to rest at the
        // origin.
        Assert.Equal(Vector2.zero, (Vector2)GameScene.Sword.transform.position);
        Device.SetAxis(1, "Horizontal", -1);
        // Player 2 starts at x = 2, so walking left for 15 frames brings it onto the sword lying
        // at the origin.
        Step(15);
        Assert.True(p[1].IsHoldingSword);
    }

    [Fact]
    public void Throw_passes_over_a_player_in_flight_and_lands_in_its_hand() {
        var p = Load();
        TakeSword(p[0]);
        // The lower throw speed keeps the sword in the air over player 2 at (3.5, 3) for longer.
        // This shows a player is not picked up mid-flight, only after the landing.
        GameScene.Sword.throwSpeed = 3;
        Put(p[1], 3.5f, 3);
        Device.Press(0, "Throw");
        Step(40);
        Assert.False(p[1].IsHoldingSword);
        Step(15);
        Assert.True(p[1].IsHoldingSword);
    }

    [Fact]
    public void Health_rats_bite_until_the_player_dies() {
        var p = Load();
        Step(2);
        var killed = false;
        p[1].PlayerKilled += (sender, e) => killed = true;
        Put(Rat(0), 1.2f, 0);
        Step(60);
        // One rat took 5 health in 60 frames. The slider shows 95 / 100 = 0.95.
        Assert.Equal(95, p[1].currentHealth);
        Assert.Equal(0.95f, p[1].slider.value, 3);
        // Health is set directly to 5 so the next bites finish the player within 50 frames.
        p[1].currentHealth = 5;
        Step(50);
        Assert.False(p[1].IsAlive);
        Assert.True(killed);
        Assert.Equal("Death", State(p[1]));
        Assert.True(p[1].PlayerDeathSound.isPlaying);
    }

    [Fact]
    public void Health_heals_only_after_the_healing_delay_up_to_the_maximum() {
        var p = Load();
        p[0].Damage(15);
        // After 95 frames health is still 85, so healing has not started. By frame 105 it is 95,
        // and by frame 155 it stops at the maximum of 100.
        Step(95);
        Assert.Equal(85, p[0].currentHealth);
        Step(10);
        Assert.Equal(95, p[0].currentHealth);
        Step(50);
        Assert.Equal(100, p[0].currentHealth);
    }

    [Fact]
    public void Holding_the_sword_burns_and_death_drops_it() {
        var p = Load();
        TakeSword(p[0]);
        Step(50);
        // Holding the sword cost 4 health over 52 frames.
        Assert.Equal(96, p[0].currentHealth);
        GameScene.Sword.throwSpeed = 3;
        // Player 2 is dead and put on the flight path before player 1 dies. The sword dropped at
        // player 1's death must then pass the dead player without being taken.
        p[1].Damage(100);
        Put(p[1], 3.5f, 3);
        p[0].Damage(100);
        Assert.False(p[0].IsHoldingSword);
        Assert.Null(GameScene.Sword.transform.parent);
        Step(55);
        Assert.False(p[1].IsHoldingSword);
        Assert.Null(GameScene.Sword.transform.parent);
    }

    [Fact]
    public void Rats_head_for_the_nearest_player_then_die_fade_and_go() {
        var p = Load();
        Step(2);
        var rat = Rat(0);
        // The expected target is the player at the smallest squared distance from the rat.
        var target = p.OrderBy(player => Vector2.SqrMagnitude(player.transform.position - rat.transform.position)).First();
        var before = (Vector2)rat.transform.position;
        Step(1);
        var moved = (Vector2)rat.transform.position - before;
        Assert.Equal(0.06f, moved.magnitude, 3);
        var heading = Vector2.Angle(moved, Vector2.right);
        // The heading is a multiple of 45 degrees. Together with the next line, the rat moves
        // along the nearest of eight directions to its target, within 22.5 degrees.
        Assert.Equal(Math.Round(heading / 45) * 45, heading, 1);
        Assert.True(Vector2.Angle(moved, (Vector2)target.transform.position - before) <= 22.5f);
        // The sprite's forward z is -1 when the rat moves left and +1 otherwise, which flips its
        // facing.
        Assert.Equal(moved.x < 0 ? -1f : 1f, rat.AgentSprite.transform.forward.z, 3);

        // Player 1 stands on the rat as it dies. Health still at 100 at the end shows a dying rat
        // does not bite.
        Put(p[0], rat.transform.position.x, rat.transform.position.y);
        rat.KillAgent();
        Assert.Equal("Die", rat.AgentAnimator.trigger);
        Assert.Equal(1, GameScene.Waves.GibsParent.childCount);
        Step(25);
        Assert.Equal(0.5f, rat.AgentSprite.color.a, 1);
        // The rat has not moved since it died, while its sprite's alpha has fallen to 0.5 after 25
        // frames.
        Assert.Equal(before + moved, (Vector2)rat.transform.position);
        Step(30);
        // This uses the stub's bool conversion: a destroyed rat counts as false.
        Assert.False(rat);
        Assert.Equal(100, p[0].currentHealth);
    }

    [Fact]
    public void Rats_leave_a_dead_player_for_a_living_one() {
        var p = Load();
        Step(2);
        p[0].Damage(100);
        Put(Rat(0), -1, 0);
        Step(10);
        Assert.True(Rat(0).transform.position.x > -1);
    }

    [Fact]
    public void Waves_spawn_at_distinct_points_count_kills_and_start_the_next() {
        var p = Load();
        int started = 0, cleared = 0;
        GameScene.Waves.WaveStarting.AddListener(() => started++);
        GameScene.Waves.AllAgentsInWaveKilled.AddListener(() => cleared++);
        TakeSword(p[0]);
        Assert.Equal("Wave 1", GameScene.Waves.WaveTxt.text);
        Assert.NotEqual((Vector2)Rat(0).transform.position, (Vector2)Rat(1).transform.position);
        KillRats();
        Step(60);
        KillRats();
        // A score of 3 means two kills in the first KillRats call and one more, spawned after the
        // 60 frames, in the second.
        Assert.Equal("Score: 3", GameScene.Waves.ScoreTxt.text);
        Assert.Equal(1, cleared);
        Step(140);
        // The next wave is not yet shown after 140 frames but is 15 frames later. Only one
        // WaveStarting event is raised in all.
        Assert.Equal("Wave 1", GameScene.Waves.WaveTxt.text);
        Step(15);
        Assert.Equal("Wave 2", GameScene.Waves.WaveTxt.text);
        Assert.Equal(1, started);
    }

    [Fact]
    public void Waves_never_have_more_rats_alive_than_the_curve_allows() {
        Load();
        for (var i = 0; i < 200; ++i) {
            Step(1);
            // The crowd never holds more than two rats in any of the 200 frames, and it is full at
            // the end.
            Assert.True(GameScene.Crowd.childCount <= 2);
        }
        Assert.Equal(2, GameScene.Crowd.childCount);
    }

    [Fact]
    public void Game_over_stops_spawning_and_the_restart_button_reloads_into_wave_one() {
        var p = Load();
        // A click while both players live is ignored: the same player objects remain and the
        // restart group stays hidden at alpha 0.
        GameScene.ClickRestart();
        Step(3);
        Assert.Same(p[0], GameScene.Players[0]);
        Assert.Equal(0f, GameScene.RestartGroup.alpha);

        p[0].Damage(100);
        p[1].Damage(100);
        Assert.Equal(1f, GameScene.RestartGroup.alpha);
        Rat(0).KillAgent();
        GameScene.Waves.KillAnAgent();
        Step(100);
        // With both players dead, two kills leave one rat, and 100 frames spawn no more.
        Assert.Equal(1, GameScene.Crowd.childCount);

        GameScene.ClickRestart();
        // The click is handled outside a frame, so the scene reloads at once with new player
        // objects.
        Assert.NotSame(p[0], GameScene.Players[0]);
        Step(1);
        Assert.Equal("Wave 1", GameScene.Waves.WaveTxt.text);
        Assert.True(GameScene.Players[0].enabled);
    }

    [Fact]
    public void Tutorial_runs_each_step_for_every_player_then_the_waves() {
        // The flag is static and outlives the scene. It is cleared through reflection so the
        // tutorial runs again in this test.
        typeof(TutorialDirector).GetField("s_tutorialHasRun", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        var p = Load(tutorial: true);
        var director = GameScene.Tutorial;
        Assert.False(p[0].enabled);
        // Each tutorial panel appears after a 150-frame pause. The move panel stays until both
        // players have moved.
        Step(150);
        Assert.True(director.HowToMoveUI.activeSelf);
        Device.SetAxis(0, "Horizontal", 1);
        Step(2);
        Device.SetAxis(0, "Horizontal", 0);
        Step(2);
        Assert.True(director.HowToMoveUI.activeSelf);
        Device.SetAxis(1, "Horizontal", 1);
        Step(2);
        Device.SetAxis(1, "Horizontal", 0);
        Step(2);
        Assert.False(director.HowToMoveUI.activeSelf);

        Step(150);
        Assert.True(director.HowToDodgeUI.activeSelf);
        Device.Press(0, "Attack");
        Device.Press(1, "Attack");
        Step(2);
        Assert.False(director.HowToDodgeUI.activeSelf);

        Step(150);
        var lore = director.SwordLoreUI.GetComponentInChildren<UnityEngine.UI.Text>();
        Assert.True(director.SwordLoreUI.activeSelf);
        Assert.Equal(director.SwordLore[0], lore.text);
        Step(140);
        // After 140 frames the lore text is fading and has risen above its start.
        Assert.True(lore.color.a < 1 && lore.rectTransform.anchoredPosition.y > 0);
        Step(220);
        Assert.False(director.SwordLoreUI.activeSelf);
        Step(150);
        Assert.True(director.HowToSwordUI.activeSelf);

        TakeSword(p[0]);
        Device.Press(0, "Attack");
        Step(20);
        Put(p[1], 0, 0);
        Device.Press(0, "Throw");
        Step(60);
        Device.Press(1, "Throw");
        Step(60);
        // Each player must catch and hold the sword. The sword panel stays open until the holder,
        // player 2, attacks.
        Assert.True(p[1].IsHoldingSword && director.HowToSwordUI.activeSelf);
        Device.Press(1, "Attack");
        Step(2);
        Assert.False(director.HowToSwordUI.activeSelf);

        Step(150);
        Assert.True(director.RatLoreUI.activeSelf);
        Assert.False(GameScene.Waves.gameObject.activeSelf);
        Step(200);
        Assert.Equal("Wave 1", GameScene.Waves.WaveTxt.text);
        Assert.True(director.HUD.activeSelf);
        Assert.True(director.MainMusic.isPlaying);
        Assert.False(director.Ambience.isPlaying);
    }

    [Fact]
    public void Camera_centres_on_the_players_and_fits_them() {
        var p = Load();
        Put(p[0], -10, 1);
        Put(p[1], 10, -1);
        Step(1);
        var camera = Camera.main;
        Assert.Equal(new Vector3(0, 0, -10), camera.transform.position);
        // The players are 20 apart in x, so half the width, 10, is divided by the aspect ratio,
        // plus a margin of 2.
        Assert.Equal(10 / camera.aspect + 2, camera.orthographicSize, 3);
        Put(p[0], 1, 6);
        Put(p[1], 1, -6);
        Step(1);
        // With y at ±6, the size is 6 + 2 = 8.
        Assert.Equal(8f, camera.orthographicSize, 3);
        Put(p[0], 1, 0);
        Put(p[1], 1, 0);
        Step(1);
        // With both players on one point the size is 5, not 0 + 2 = 2, so 5 acts as a lower bound.
        Assert.Equal(5f, camera.orthographicSize, 3);
    }

    [Fact]
    public void Billboard_faces_the_camera() {
        var p = Load();
        var bar = p[0].slider.transform;
        // With the orthographic camera the bar faces -z. After the switch to perspective it points
        // at the camera's position.
        Assert.Equal(-1f, bar.forward.z, 3);
        Camera.main.orthographic = false;
        Step(1);
        Assert.Equal(1f, Vector3.Dot(bar.forward, (Camera.main.transform.position - bar.position).normalized), 3);
    }

    [Fact]
    public void Input_set_up_finds_the_platform_and_serves_the_players() {
        var log = new StringWriter();
        var output = Console.Out;
        Console.SetOut(log);
        try {
            // The console output is captured during Load so the input set-up's platform message
            // can be checked.
            Load();
        }
        finally {
            Console.SetOut(output);
        }
        Assert.Contains("Rewired: platform Windows", log.ToString());
        // Asking twice for a player gives the same object.
        Assert.Same(ReInput.players.GetPlayer(1), ReInput.players.GetPlayer(1));
    }
}
