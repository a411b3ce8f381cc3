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

    /// <summary>
    /// Tokens starting with red. must name one of these, and they match the events wired to red's
    /// PlayerInputSystem in Main.
    /// </summary>
    static readonly string[] redActions = { "Move", "Attack", "Run", "Roll", "ToggleTarget" };
    /// <summary>
    /// Blue is driven through Input.Press for these buttons and Input.SetAxis for these axes, held
    /// for the length of one line.
    /// </summary>
    static readonly string[] blueButtons = { "Attack", "Roll", "Run", "Target" };
    static readonly string[] blueAxes = { "Horizontal", "Vertical" };

    public static void Main()
    {
        // Runs when the scene loads. The default build has two players: blue is driven by
        // PlayerInput_Demo, and red by a PlayerInput whose action events call PlayerInputSystem.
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
        // The engine runs a frame (Start gives the players their targets) before it reads input.
        Engine.Step();
        // Current is read only after the load has run the registered builder.
        var battle = BattleScene.Current;
        var red = battle.Players[1].GetComponent<PlayerInput>();
        // Counts of Throw triggers already handled per player; a higher count from the Animator
        // means a new throw.
        var throwsSeen = battle.Players.ToDictionary(p => p, p => 0);
        // Records when each pending throw should release. Entries last from one line to the next,
        // so a release due after a line ends fires during the next line.
        var releaseAt = new Dictionary<Player, float>();
        battle.Game.winnerPanel.events.onShowCompleted.AddListener(() => Console.WriteLine("Winner: " + battle.Game.winnerLabel.text));

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // A line reads as seconds followed by held inputs, for example 0.5 Attack
            // Horizontal=-1 red.Move=0,1.
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
            // The whole line is read before any of it is held, so a mistyped line is skipped.
            var holds = new List<Action>();
            var performed = new List<string>();
            int frames;
            try
            {
                // The small margin keeps float error from adding a frame: with a 0.02 s step, 0.1
                // s gives 5 frames, not 6. Zero or negative seconds give no frames.
                frames = (int)Math.Ceiling(Parse(parts[0]) / Engine.StepTime - 1e-3);
                foreach (string token in parts.Skip(1))
                {
                    var pair = token.Split('=');
                    if (token.StartsWith("red."))
                    {
                        string action = pair[0].Substring(4);
                        if (!redActions.Contains(action)) throw new FormatException("unknown action " + token);
                        // red.Move=0.5,1 sends Vector2(0.5, 1), and a token without = carries no
                        // value.
                        object value = pair.Length > 1 ? ParseStick(pair[1]) : null;
                        holds.Add(() => red.Perform(action, value));
                        performed.Add(action);
                    }
                    else if (pair.Length > 1)
                    {
                        if (!blueAxes.Contains(pair[0])) throw new FormatException("unknown axis " + pair[0]);
                        float value = Parse(pair[1]);
                        holds.Add(() => Input.SetAxis(pair[0], value));
                    }
                    else if (blueButtons.Contains(token)) holds.Add(() => Input.Press(token));
                    else throw new FormatException("unknown button " + token);
                }
            }
            catch (FormatException e)
            {
                Console.WriteLine($"Skipped \"{line}\": {e.Message}");
                continue;
            }

            holds.ForEach(hold => hold());
            for (int i = 0; i < frames; i++)
            {
                Engine.Step();
                foreach (var p in battle.Players)
                {
                    // Where the throw clip would fire its release event, call it as the engine would.
                    int thrown = p.Model.GetComponent<Animator>().TriggerCount("Throw");
                    // A rise in the count schedules a release ThrowRelease seconds later. A second
                    // throw before that release replaces it, so only the later release fires.
                    if (thrown > throwsSeen[p])
                    {
                        throwsSeen[p] = thrown;
                        releaseAt[p] = Time.time + ThrowRelease;
                    }
                    // The 1e-4 margin lets a release that is due at exactly this frame's time fire
                    // despite float rounding.
                    if (releaseAt.TryGetValue(p, out float at) && Time.time >= at - 1e-4f)
                    {
                        releaseAt.Remove(p);
                        p.Model.SendMessage("ExecuteThrow");
                    }
                }
            }

            // Inputs last only for this line: axes and buttons are let go, and each red action
            // that was performed is cancelled, so its handler reads a default value.
            Input.ReleaseAll();
            foreach (string action in performed) red.Cancel(action);
            foreach (var p in battle.Players)
            {
                // The first true flag wins, in the order dead, filling, rolling, running, moving,
                // and otherwise idle.
                string state = !p.IsAlive ? "dead" : p.IsFillingBalloon ? "filling" : p.IsRolling ? "rolling"
                    : p.IsRunning ? "running" : p.IsMoving ? "moving" : "idle";
                Console.WriteLine($"{p.Name,-5} at {p.transform.position}  health {p.Health}  stamina {p.Stamina:F1}  balloons {p.Balloons}  {state}");
            }
        }
    }

    /// <summary>
    /// Invariant culture makes 0.5 parse the same under any locale. Anything else throws
    /// FormatException, which skips the line.
    /// </summary>
    static float Parse(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)
        ? f : throw new FormatException("not a number: " + s);

    static object ParseStick(string s)
    {
        var xy = s.Split(',');
        // A stick value needs exactly two parts, x and y.
        if (xy.Length != 2) throw new FormatException("not x,y: " + s);
        return new Vector2(Parse(xy[0]), Parse(xy[1]));
    }
}
