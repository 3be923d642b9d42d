// The start: plays the engine's part. It loads the "Game" scene, then reads one line a step from
// standard input: the frames to run, `P.Axis=value` (held until changed), `P.Button` (pressed in
// the step's first frame) and `click` (the restart button), and prints the game's state after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

GameScene.Register();
SceneManager.LoadScene("Game");

string line;
while ((line = Console.ReadLine()) != null) {
    var frames = 0;
    var inputs = new List<Action>();
    string unread = null;
    foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
        var input = Regex.Match(word, @"^(\d+)\.(\w+)(=(-?[0-9.]+))?$");
        if (int.TryParse(word, out var count) && count >= 0) {
            frames += count;
        }
        else if (word == "click") {
            inputs.Add(GameScene.ClickRestart);
        }
        else if (input.Success && float.TryParse(input.Groups[4].Success ? input.Groups[4].Value : "0", NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) {
            var id = int.Parse(input.Groups[1].Value);
            var action = input.Groups[2].Value;
            inputs.Add(input.Groups[3].Success ? () => Rewired.Device.SetAxis(id, action, value) : () => Rewired.Device.Press(id, action));
        }
        else {
            unread ??= word;
        }
    }
    if (unread != null) {
        Console.WriteLine($"Can't read '{unread}': line skipped.");
        continue;
    }
    inputs.ForEach(input => input());
    for (var i = 0; i < frames; ++i) {
        Engine.Step();
    }
    Console.WriteLine(Status());
}

static string Status() {
    var players = GameScene.Players.Select(p => $"P{p.playerId} {(Vector2)p.transform.position} hp {p.currentHealth}{(p.IsHoldingSword ? " sword" : "")}");
    var tutorial = GameScene.Tutorial;
    var panel = new[] { tutorial.HowToMoveUI, tutorial.HowToDodgeUI, tutorial.HowToSwordUI, tutorial.SwordLoreUI, tutorial.RatLoreUI }
        .FirstOrDefault(ui => ui.activeInHierarchy);
    var showing = panel == null ? "-" : panel.name + (panel.GetComponentInChildren<Text>() is Text lore ? ": " + lore.text : "");
    return string.Format(CultureInfo.InvariantCulture, "t={0:F2} | {1} | rats {2} | {3} | {4} | showing {5} | restart {6}",
        Time.time, string.Join(" | ", players), GameScene.Crowd.childCount, GameScene.Waves.WaveTxt.text,
        GameScene.Waves.ScoreTxt.text, showing, GameScene.RestartGroup.alpha > 0 ? "shown" : "hidden");
}
