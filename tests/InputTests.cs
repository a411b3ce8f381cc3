/*
 * Tests player control and player joining in a simulated battle scene, with all scene objects
 * built and time advanced through Engine. InputPlayerTests build a three-player BattleScene and
 * drive Blue, the first player, in one of two ways: a PlayerInput whose named action events are
 * wired to PlayerInputSystem handlers, or PlayerInput_Demo read through the static Input helpers.
 * Each test then checks movement, running, targeting, throws and rolls. InputJoinTests set up a
 * PlayerInputManager with PlayerManager, and optionally CharacterSwitcher, on its join event. They
 * check which prefab each joined player is cloned from and what PlayerManager writes to the
 * console. Both constructors call Engine.Reset, so every test starts from an empty world.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaNix;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class InputPlayerTests
{
    /// <summary>
    /// Handles returned by BattleScene.Build. Blue is Players[0], and the tests expect Players[2]
    /// to be the target that ToggleTarget picks.
    /// </summary>
    BattleScene.Handles h;
    /// <summary>
    /// Stays null in demo mode, because Start returns before adding a PlayerInput.
    /// </summary>
    PlayerInput input;
    Player Blue => h.Players[0];

    public InputPlayerTests()
    {
        Engine.Reset();
        // A fixed temp subfolder, so every run of this class shares the same persistent data
        // folder.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "input-tests");
    }

    /// <summary>The battle scene with Blue driven by the Input System, its actions wired as Invoke Unity Events.</summary>
    void Start(bool demo = false)
    {
        Engine.Build(() =>
        {
            h = BattleScene.Build(3);
            // Demo mode adds only PlayerInput_Demo. Demo tests must therefore drive Blue through
            // the static Input helpers rather than input.
            if (demo)
            {
                Blue.gameObject.AddComponent<PlayerInput_Demo>();
                return;
            }
            input = Blue.gameObject.AddComponent<PlayerInput>();
            var sys = Blue.gameObject.AddComponent<PlayerInputSystem>();
            // Each action is wired by hand to its handler, so an action left out of this list
            // never reaches PlayerInputSystem.
            input.Event("Move").AddListener(sys.OnMove);
            input.Event("Run").AddListener(sys.OnRun);
            input.Event("Attack").AddListener(sys.OnAttack);
            input.Event("Roll").AddListener(sys.OnRoll);
            input.Event("ToggleTarget").AddListener(sys.OnToggleTarget);
        });
        // Advances one frame after the build, before the test performs any action.
        Engine.Step();
    }

    /// <summary>
    /// Counts how often the Throw trigger was set on the model's Animator. The tests use this as
    /// the number of attacks actually performed.
    /// </summary>
    static int Throws(Player p) => p.Model.GetComponent<Animator>().TriggerCount("Throw");

    [Fact]
    public void PlayerInputSystem_MovesRunsAndActsOncePerPress()
    {
        Start();
        Vector3 from = Blue.transform.position;
        // Forward stick (0, 1) held for 0.5 s. A z distance of 2.3 to 2.7 allows about 5 units per
        // second with slack, and x must stay within 0.01.
        input.Perform("Move", new Vector2(0f, 1f));
        Engine.Run(0.5f);
        Vector3 moved = Blue.transform.position - from;
        Assert.InRange(moved.z, 2.3f, 2.7f);
        Assert.InRange(Mathf.Abs(moved.x), 0f, 0.01f);

        // Holding Run for 0.5 s must set IsRunning and drain Stamina below 5. Cancelling it clears
        // IsRunning after one step.
        input.Perform("Run");
        Engine.Run(0.5f);
        Assert.True(Blue.IsRunning);
        Assert.True(Blue.Stamina < 5f);
        input.Cancel("Run");
        Engine.Step();
        Assert.False(Blue.IsRunning);

        // The target is checked right after Perform with no step in between, so the switch happens
        // inside the event itself. The check after Cancel shows that releasing the button does not
        // toggle again.
        input.Perform("ToggleTarget");
        Assert.Same(h.Players[2], Blue.CurrentTarget);
        Engine.Step();
        input.Cancel("ToggleTarget");
        Assert.Same(h.Players[2], Blue.CurrentTarget);

        // Attack is held across a frame before release, yet the throw count must be exactly 1: one
        // throw per press, not one per held frame.
        input.Perform("Attack");
        Engine.Step();
        input.Cancel("Attack");
        Assert.Equal(1, Throws(Blue));

        input.Perform("Roll");
        // IsRolling must be set at once, before any step.
        Assert.True(Blue.IsRolling);

        input.Cancel("Move");
        // The 1 s run lets the roll end. The next 0.5 s must leave x and z unchanged (y is not
        // compared) and IsMoving false.
        Engine.Run(1f);
        Vector3 at = Blue.transform.position;
        Engine.Run(0.5f);
        Assert.Equal((at.x, at.z), (Blue.transform.position.x, Blue.transform.position.z));
        Assert.False(Blue.IsMoving);
    }

    [Fact]
    public void PlayerInput_Demo_DrivesThePlayerAndARollFrameSkipsMove()
    {
        Start(demo: true);
        Input.SetAxis("Horizontal", 1f);
        Input.Press("Run");
        Engine.Run(0.2f);
        Assert.True(Blue.IsRunning);
        // With Horizontal at 1 and Run held for 0.2 s, the speed must reach 7.5.
        Assert.Equal(7.5f, Blue.speed, 3);

        Input.Press("Roll");
        Engine.Step();
        Assert.True(Blue.IsRolling);
        // Speed is unchanged on the step where the roll begins and falls to 7.5 / 3 = 2.5 on the
        // next. The frame that starts a roll therefore skips the movement update.
        Assert.Equal(7.5f, Blue.speed, 3);
        Engine.Step();
        Assert.Equal(7.5f / 3f, Blue.speed, 3);

        Input.Release("Run");
        Engine.Run(0.5f);
        Input.Press("Target");
        Input.Press("Attack");
        // Target and Attack are pressed together and given two steps. Afterwards the target is
        // Players[2] and exactly one throw has happened.
        Engine.Step();
        Engine.Step();
        Assert.Same(h.Players[2], Blue.CurrentTarget);
        Assert.Equal(1, Throws(Blue));
    }
}

public class InputJoinTests
{
    /// <summary>
    /// Filled by Build in order P0, P1 and so on. The same list is handed to CharacterSwitcher as
    /// its players.
    /// </summary>
    readonly List<GameObject> prefabs = new List<GameObject>();
    /// <summary>
    /// Every PlayerInput passed to playerJoinedEvent, in join order.
    /// </summary>
    readonly List<PlayerInput> joined = new List<PlayerInput>();
    PlayerInputManager manager;

    public InputJoinTests() => Engine.Reset();

    /// <summary>A PlayerInputManager object as the game has it, with the given player prefabs.</summary>
    void Build(int prefabCount, bool switcher = true)
    {
        Engine.Build(() =>
        {
            for (int i = 0; i < prefabCount; i++)
            {
                prefabs.Add(Engine.Prefab("P" + i));
                prefabs[i].AddComponent<PlayerInput>();
            }
            var go = new GameObject("Players");
            manager = go.AddComponent<PlayerInputManager>();
            manager.maxPlayerCount = 4;
            manager.availableDevices.Add(new InputDevice("Keyboard"));
            var pm = go.AddComponent<PlayerManager>();
            // Listeners run in the order they are added. Each join is therefore seen first by
            // PlayerManager, then recorded in joined, and last by CharacterSwitcher, which picks
            // the prefab for the next join.
            manager.playerJoinedEvent.AddListener(pm.OnPlayerJoined);
            manager.playerPrefab = prefabs[0];
            manager.playerJoinedEvent.AddListener(joined.Add);
            if (switcher)
            {
                var cs = go.AddComponent<CharacterSwitcher>();
                // Writes the switcher's non-public players field.
                Engine.Set(cs, "players", prefabs);
                manager.playerJoinedEvent.AddListener(cs.SwitchNextSpawnCharacter);
            }
        });
    }

    [Fact]
    public void CharacterSwitcher_JoinsThreePlayersEachFromTheNextPrefab()
    {
        Build(4);
        // With 4 prefabs, the step produces three joins cloned from P0, P1 and P2 with indices 0
        // to 2. The switcher leaves playerPrefab at P3, ready for a fourth.
        Engine.Step();
        Assert.Equal(new[] { "P0(Clone)", "P1(Clone)", "P2(Clone)" }, joined.Select(p => p.name));
        Assert.Equal(new[] { 0, 1, 2 }, joined.Select(p => p.playerIndex));
        Assert.Equal(3, manager.playerCount);
        Assert.Same(prefabs[3], manager.playerPrefab);
    }

    [Fact]
    public void CharacterSwitcher_NeedsOneMorePrefabThanJoins()
    {
        Build(3);
        // With only 3 prefabs, the third join moves the switcher on to prefabs[3], and the
        // ArgumentOutOfRangeException comes out of the step.
        Assert.Throws<ArgumentOutOfRangeException>(() => Engine.Step());
    }

    [Fact]
    public void PlayerManager_LogsEachJoinAndASecondOneDestroysItself()
    {
        Build(1, switcher: false);
        // Console output is captured and restored in finally, so a failing join cannot leave
        // stdout redirected for later tests.
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            manager.JoinPlayer();
            manager.JoinPlayer();
        }
        finally
        {
            Console.SetOut(old);
        }
        // Each join logs its index and device, then the player count against maxPlayerCount 4.
        Assert.Equal(new[] { "Joined 0 - Keyboard", "Player Count 1/4", "Joined 1 - Gamepad", "Player Count 2/4" },
            log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

        // A second PlayerManager created later must be destroyed within a step. _Instance stays
        // the manager object's own PlayerManager.
        var second = new GameObject("Second").AddComponent<PlayerManager>();
        Engine.Step();
        // Unity's overloaded == makes a destroyed component compare equal to null, which
        // Assert.Null would not see.
        Assert.True(second == null);
        Assert.Same(manager.GetComponent<PlayerManager>(), PlayerManager._Instance);
    }
}
