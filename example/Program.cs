// The start: does the engine's part for the battle scene. It loads Assets/Scenes/Battle.unity, built in
// code by BattleScene, and plays it from standard input, one line of held input at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PellaNix;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>The throw clip's release event comes this long after the "Throw" trigger.</summary>
    const float ThrowRelease = 0.25f;

    static readonly string[] redActions = { "Move", "Attack", "Run", "Roll", "ToggleTarget" };

    public static void Main()
    {
        Engine.RegisterScene(BattleScene.Path, () =>
        {
            var players = BattleScene.Build().Players;
            players[0].gameObject.AddComponent<PlayerInput_Demo>();
            var input = players[1].gameObject.AddComponent<PlayerInput>();
            var system = players[1].gameObject.AddComponent<PlayerInputSystem>();
            input.Event("Move").AddListener(system.OnMove);
            input.Event("Attack").AddListener(system.OnAttack);
            input.Event("Run").AddListener(system.OnRun);
            input.Event("Roll").AddListener(system.OnRoll);
            input.Event("ToggleTarget").AddListener(system.OnToggleTarget);
        });
        SceneManager.LoadScene("Battle");
        var battle = BattleScene.Current;
        var red = battle.Players[1].GetComponent<PlayerInput>();
        var throwsSeen = battle.Players.ToDictionary(p => p, p => 0);
        var releaseAt = new Dictionary<Player, float>();
        battle.Game.winnerPanel.events.onShowCompleted.AddListener(() => Console.WriteLine("Winner: " + battle.Game.winnerLabel.text));

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
            var performed = new List<string>();
            foreach (string token in parts.Skip(1))
            {
                var pair = token.Split('=');
                if (token.StartsWith("red."))
                {
                    string action = pair[0].Substring(4);
                    if (!redActions.Contains(action)) throw new FormatException("Unknown action: " + token);
                    red.Perform(action, pair.Length > 1 ? ParseStick(pair[1]) : null);
                    performed.Add(action);
                }
                else if (pair.Length > 1) Input.SetAxis(pair[0], Parse(pair[1]));
                else Input.Press(token);
            }

            int frames = (int)Math.Ceiling(Parse(parts[0]) / Engine.StepTime - 1e-3);
            for (int i = 0; i < frames; i++)
            {
                Engine.Step();
                foreach (var p in battle.Players)
                {
                    // Where the throw clip would fire its release event, call it as the engine would.
                    int thrown = p.Model.GetComponent<Animator>().TriggerCount("Throw");
                    if (thrown > throwsSeen[p])
                    {
                        throwsSeen[p] = thrown;
                        releaseAt[p] = Time.time + ThrowRelease;
                    }
                    if (releaseAt.TryGetValue(p, out float at) && Time.time >= at - 1e-4f)
                    {
                        releaseAt.Remove(p);
                        p.Model.SendMessage("ExecuteThrow");
                    }
                }
            }

            Input.ReleaseAll();
            foreach (string action in performed) red.Cancel(action);
            foreach (var p in battle.Players)
            {
                string state = !p.IsAlive ? "dead" : p.IsFillingBalloon ? "filling" : p.IsRolling ? "rolling"
                    : p.IsRunning ? "running" : p.IsMoving ? "moving" : "idle";
                Console.WriteLine($"{p.Name,-5} at {p.transform.position}  health {p.Health}  stamina {p.Stamina:F1}  balloons {p.Balloons}  {state}");
            }
        }
    }

    static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static object ParseStick(string s)
    {
        var xy = s.Split(',');
        return new Vector2(Parse(xy[0]), Parse(xy[1]));
    }
}
