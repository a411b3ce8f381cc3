/*
 * Runs a simulated battle scene step by step and checks how players move, run, roll, throw,
 * refill, pick targets, react to animation events and respond to a health-capping key.
 * BattleBase's constructor resets the engine and builds the scene with the chosen player count. It
 * then attaches BattleProbe to the balloon prefab and steps once, so every Start-time setup has
 * run before a test body begins. The static BattleProbe.Spawned list is the shared state through
 * which tests find thrown balloons. Helpers read members by name through Engine.Get and advance
 * time in whole StepTime increments. xUnit makes a new class instance per test, so each test gets
 * a fresh scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaNix;
using Torleno.ProjectileToolkit.Demo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Rides on each spawned balloon (it is added to the prefab) so tests can find it.</summary>
public class BattleProbe : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives the probe instances. Each spawned balloon's Awake appends here and
    /// BattleBase clears it before building, so the list holds only this test's balloons. Ball
    /// reads the last entry.
    /// </summary>
    public static readonly List<BattleProbe> Spawned = new List<BattleProbe>();
    void Awake() => Spawned.Add(this);
}

/// <summary>
/// Shared fixture for the battle tests. It builds the scene and provides time-stepping, throwing
/// and field-reading helpers.
/// </summary>
public abstract class BattleBase
{
    /// <summary>
    /// Assigned inside the Engine.Build callback, so it is only usable after the constructor's
    /// Build call returns.
    /// </summary>
    protected BattleScene.Handles h;
    protected Player Blue => h.Players[0];
    protected Player Red => h.Players[1];
    /// <summary>
    /// Index 2 exists only when the fixture was built with a count of 3, as BattleStartTests does.
    /// </summary>
    protected Player Green => h.Players[2];

    protected BattleBase(int count = 2)
    {
        // Clears engine state left by the previous test before anything new is created.
        Engine.Reset();
        // Points persistentDataPath at a temp subfolder, so anything the scene writes there stays
        // out of real app data.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "battle-tests");
        // Cleared before the scene is built, so Spawned only ever holds balloons created during
        // this test.
        BattleProbe.Spawned.Clear();
        Engine.Build(() => h = BattleScene.Build(count));
        // Added to the prefab after the build, so every later instantiation carries a probe that
        // registers itself.
        h.BalloonPrefab.gameObject.AddComponent<BattleProbe>();
        // One step lets Start run on all components, so tests begin from full health, set targets
        // and playing music.
        Engine.Step();
    }

    /// <summary>
    /// Names of every clip recorded by AudioSource.Played so far, in play order. Tests check
    /// membership, not position.
    /// </summary>
    protected static List<string> Sounds => AudioSource.Played.Select(s => s.Clip.name).ToList();
    protected static Animator Anim(Player p) => p.Model.GetComponent<Animator>();
    protected static T F<T>(object o, string field) => Engine.Get<T>(o, field);
    /// <summary>
    /// Returns the named FillBar's image fillAmount, which is the bar's current fraction from 0 to
    /// 1.
    /// </summary>
    protected static float Fill(PlayerUI ui, string bar) => F<FillBar>(ui, bar).Fill.fillAmount;
    /// <summary>
    /// Throws if nothing has spawned yet, because Last on an empty list raises
    /// InvalidOperationException.
    /// </summary>
    protected GameObject Ball => BattleProbe.Spawned.Last().gameObject;

    protected static void Walk(Player p, Vector3 dir, float seconds, bool run = false)
    {
        // Advances one StepTime per iteration until seconds is covered. The 1e-4 slack stops a
        // float sum landing just under seconds from adding one extra step.
        for (float t = 0; t < seconds - 1e-4f; t += Engine.StepTime)
        {
            // Move is repeated before every step, so the direction stays applied for the whole
            // duration.
            p.Move(dir);
            if (run)
            {
                // Run(true) is also sent every step, so running is requested throughout the walk.
                p.Run(true);
            }
            Engine.Step();
        }
    }

    /// <summary>
    /// Action only starts the throw and adds no balloon. The balloon spawns on the ExecuteThrow
    /// message, which this helper sends to the model at once.
    /// </summary>
    protected static void Throw(Player p)
    {
        p.Action();
        p.Model.gameObject.SendMessage("ExecuteThrow");
    }
}

public class BattleStartTests : BattleBase
{
    /// <summary>
    /// Three players, so targeting has two choices to cycle through and a kill can happen before
    /// the last player wins.
    /// </summary>
    public BattleStartTests() : base(3) { }

    [Fact]
    public void Start_SetsUpPlayersUiTargetsAndMusic()
    {
        // activePlayers must hold all three built players after Start.
        Assert.Equal(3, F<List<Player>>(h.Game, "activePlayers").Count);
        for (int i = 0; i < 3; i++)
        {
            Player p = h.Players[i];
            PlayerUI ui = h.UIs[i];
            Assert.Same(ui, p.UI);
            Assert.Equal(p.SecondaryColor, F<Image>(ui, "PortraitBackground").color);
            Assert.Equal(p.Portraits.Idle, F<Image>(ui, "PortraitCharacter").sprite);
            Assert.Equal(5, F<FillBar>(ui, "HealthBar").MaxValue);
            Assert.Equal(1f, Fill(ui, "HealthBar"));
            Assert.Equal(1f, Fill(ui, "StaminaBar"));
            // Every balloon icon starts in the player's main colour, meaning all balloons are
            // full.
            Assert.All(F<Image[]>(ui, "Balloons"), b => Assert.Equal(p.MainColor, b.color));
            Assert.Equal((5, 5f), (p.Health, p.Stamina));
            Assert.Equal(p.MainColor, F<Transform>(p, "HoldPosition").GetComponentInChildren<MeshRenderer>().material.GetColor("_MainColor"));
            // The fill anchor stays hidden until a refill starts.
            Assert.False(F<Transform>(p, "FillPosition").gameObject.activeSelf);
            // Each player's targets are all the other players in Players order, so Blue starts
            // targeting Red.
            Assert.Equal(h.Players.Where(o => o != p), p.targets);
            // The indicator takes the colour of the first target.
            Assert.Equal(p.targets[0].MainColor, F<Transform>(p, "Indicator").GetComponent<SpriteRenderer>().color);
        }
        Assert.Equal("battle", h.Sound.CurrentMusicClip);
        Assert.Contains("battle", Sounds);
        // Rebuilds a two-player scene with BaseHealth 6. The bar still reads 1, showing the fill
        // is measured against the player's own base health, 6/6.
        Engine.Reset();
        Engine.Build(() => (h = BattleScene.Build()).Players[0].BaseHealth = 6);
        Engine.Step();
        Assert.Equal(1f, Fill(h.UIs[0], "HealthBar"));
    }

    [Fact]
    public void ToggleTarget_CyclesAndIndicatorFollows()
    {
        var indicator = F<Transform>(Blue, "Indicator");
        // Blue's targets are [Red, Green] and it starts on Red, so one toggle selects Green and a
        // second wraps back to Red.
        Blue.ToggleTarget();
        Engine.Step();
        Assert.Same(Green, Blue.CurrentTarget);
        Assert.Equal(Green.MainColor, indicator.GetComponent<SpriteRenderer>().color);
        // A dot product above 0.999 means the indicator's forward is within about 2.6 degrees of
        // the direction to Green, since acos(0.999) ≈ 2.56°.
        Assert.True(Vector3.Dot(indicator.forward, (Green.transform.position - indicator.position).normalized) > 0.999f);
        Blue.ToggleTarget();
        Assert.Same(Red, Blue.CurrentTarget);
        Assert.Equal(Red.MainColor, indicator.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void Kills_RetargetAndLastPlayerWins()
    {
        // Damage 5 equals the starting health of 5, so a single hit kills.
        h.BalloonPrefab.Damage = 5;
        // Switches Blue's target from Red to Green before the killing throw.
        Blue.ToggleTarget();
        Throw(Blue);
        Engine.Run(1.1f);
        Assert.False(Green.IsAlive);
        Assert.True(Anim(Green).GetBool("Lose"));
        Assert.False(F<Transform>(Green, "Indicator").gameObject.activeSelf);
        // The dead player is dropped from every target list, and Blue's current target falls back
        // to the remaining Red.
        Assert.Equal(new[] { Red }, Blue.targets);
        Assert.Same(Red, Blue.CurrentTarget);
        Assert.Equal(Red.MainColor, F<Transform>(Blue, "Indicator").GetComponent<SpriteRenderer>().color);
        Assert.Equal(new[] { Blue }, Red.targets);
        // With two players alive the winner panel stays fully transparent.
        Assert.Equal(0f, h.Game.winnerPanel.canvasGroup.alpha);

        Throw(Blue);
        // A longer run than the first kill, by the end of which the winner panel has reached alpha
        // 1.
        Engine.Run(1.5f);
        Assert.False(Red.IsAlive);
        Assert.Equal("¡BLUE HA GANADO!", h.Game.winnerLabel.text);
        Assert.Equal(Blue.Portraits.Hit, h.Game.winnerPortrait.sprite);
        Assert.True(h.Game.winnerPanel.IsVisible);
        Assert.Equal(1f, h.Game.winnerPanel.canvasGroup.alpha);
    }
}

public class BattleMoveTests : BattleBase
{
    [Fact]
    public void Move_WalksOnGroundFacingTarget_AndMirrorsAnchors()
    {
        // The exact Vector3 comparison relies on whole steps adding up to exactly one second of
        // walking.
        Walk(Blue, Vector3.right, 1f);
        Assert.Equal(new Vector3(1f, 1f, 0f), Blue.transform.position);
        // Model x-scale is 1 while the target is to the right.
        Assert.Equal(1f, Blue.Model.localScale.x);
        Walk(Blue, Vector3.forward, 0.4f);
        Walk(Blue, Vector3.right, 1.2f);
        // After Blue passes Red on x, the model flips to -1 to keep facing its target.
        Assert.True(Blue.transform.position.x > Red.transform.position.x);
        Assert.Equal(-1f, Blue.Model.localScale.x);
        // The anchors flip with facing. Throw and hold anchors go negative while the fill anchor
        // ends at +0.6.
        Assert.Equal(-0.5f, F<Transform>(Blue, "ThrowPosition").localPosition.x, 3);
        Assert.Equal(-0.6f, F<Transform>(Blue, "HoldPosition").localPosition.x, 3);
        Assert.Equal(0.6f, F<Transform>(Blue, "FillPosition").localPosition.x, 3);
        // y stays at 1 throughout, so walking keeps the player on the ground.
        Assert.Equal(1f, Blue.transform.position.y, 3);
    }

    [Fact]
    public void Run_DrainsStamina_DepletesAndRecoversWhenFull()
    {
        // One second of running moves Blue RunSpeed units and drains 2 stamina (5 → 3), so the bar
        // reads 3/5 = 0.6.
        Walk(Blue, Vector3.forward, 1f, run: true);
        Assert.Equal(Blue.RunSpeed, Blue.transform.position.z, 1);
        Assert.Equal(3f, Blue.Stamina, 2);
        Assert.Equal(0.6f, Fill(h.UIs[0], "StaminaBar"), 2);
        // The remaining 3 stamina runs out after 1.5 of these 1.6 seconds. Running then stops and
        // speed drops to half MoveSpeed while depleted.
        Walk(Blue, Vector3.back, 1.6f, run: true);
        Assert.Equal(0f, Blue.Stamina);
        Assert.False(Blue.IsRunning);
        Assert.Equal(Blue.MoveSpeed / 2f, Blue.speed, 3);
        // Stamina stays at 0 for 2.9 seconds, then is fully back to 5 within another 0.6. Recovery
        // happens all at once, not gradually.
        Engine.Run(2.9f);
        Assert.Equal(0f, Blue.Stamina);
        Engine.Run(0.6f);
        Assert.Equal(5f, Blue.Stamina);
        // Once stamina is restored, walking returns to the full MoveSpeed.
        Walk(Blue, Vector3.back, 0.1f);
        Assert.Equal(Blue.MoveSpeed, Blue.speed, 3);
    }

    [Fact]
    public void Roll_CostsStaminaPlaysAndSlowsToCutoff_ThenStaminaRecoversAfterCooldown()
    {
        // Roll needs a movement direction, which this Move supplies.
        Blue.Move(Vector3.forward);
        Blue.Roll();
        Assert.True(Blue.IsRolling);
        // A roll costs 1 stamina: 5 → 4.
        Assert.Equal(4f, Blue.Stamina);
        Assert.Equal(1, Anim(Blue).TriggerCount("Roll"));
        Assert.Contains("blueRoll", Sounds);
        // A second Roll during an active roll is ignored and charges nothing.
        Blue.Roll();
        Assert.Equal(4f, Blue.Stamina);
        float z = Blue.transform.position.z;
        Engine.Run(0.5f);
        Assert.False(Blue.IsRolling);
        // The roll finishes within 0.5 seconds after covering 1 to 3 units forward.
        Assert.InRange(Blue.transform.position.z - z, 1f, 3f);
        // At 0.95 seconds after the roll, stamina is still 4, so it does not regenerate during the
        // cooldown.
        Engine.Run(0.45f);
        Assert.Equal(4f, Blue.Stamina);
        Engine.Run(0.6f);
        // By 1.55 seconds it has regained between 0.4 and 0.7.
        Assert.InRange(Blue.Stamina, 4.4f, 4.7f);
    }

    [Fact]
    public void Roll_NeedsMovementAndFullCost()
    {
        // Without a prior Move, Roll does nothing.
        Blue.Roll();
        Assert.False(Blue.IsRolling);
        // A cost of 6 exceeds the 5 available stamina, so even a moving player is refused. No Roll
        // trigger is ever set.
        Blue.RollStaminaUse = 6f;
        Blue.Move(Vector3.forward);
        Blue.Roll();
        Assert.False(Blue.IsRolling);
        Assert.Equal(0, Anim(Blue).TriggerCount("Roll"));
    }
}

public class BattleThrowTests : BattleBase
{
    [Fact]
    public void Throw_SpawnsBalloonAtAnchorThatReachesTargetAfterThrowTime()
    {
        // Red's collider is off, so the balloon flies through Red instead of popping, which allows
        // the position check at the end.
        Red.Collider.enabled = false;
        // Blue's UI is disabled and re-enabled before throwing; the balloon-icon checks below
        // still hold afterwards.
        h.UIs[0].gameObject.SetActive(false);
        h.UIs[0].gameObject.SetActive(true);
        Blue.Action();
        // The second Action during the first throw is ignored: one Throw trigger and one "throw"
        // sound.
        Blue.Action();
        Assert.Equal(1, Anim(Blue).TriggerCount("Throw"));
        Assert.Equal(new[] { "throw" }, Sounds.Where(s => s == "throw"));
        Assert.Empty(BattleProbe.Spawned);
        Blue.Model.gameObject.SendMessage("ExecuteThrow");
        // A second ExecuteThrow does not spawn another balloon.
        Blue.Model.gameObject.SendMessage("ExecuteThrow");
        Assert.Single(BattleProbe.Spawned);
        Assert.Equal(F<Transform>(Blue, "ThrowPosition").position, Ball.transform.position);
        // Six balloons drop to 5, so icons 0–4 keep the main colour and icon 5 turns clear. An
        // icon is coloured only while its index is below Balloons.
        Assert.Equal(5, Blue.Balloons);
        var images = F<Image[]>(h.UIs[0], "Balloons");
        Assert.Equal(Blue.MainColor, images[4].color);
        Assert.Equal(Color.clear, images[5].color);
        // After exactly ThrowTime the balloon sits within 0.05 of Red's position.
        Engine.Run(Blue.ThrowTime);
        Assert.True((Ball.transform.position - Red.transform.position).magnitude < 0.05f);
    }

    [Fact]
    public void Attack_NeedsBalloonsAndCooldown()
    {
        // With zero balloons Action is refused. The single Throw trigger counted below comes from
        // the Throw helper.
        Blue.Balloons = 0;
        Blue.Action();
        Blue.Balloons = 6;
        Throw(Blue);
        // An immediate Action after a throw is blocked by the cooldown. After ShotFrequency has
        // passed it is accepted again.
        Blue.Action();
        Assert.Equal(1, Anim(Blue).TriggerCount("Throw"));
        Engine.Run(Blue.ShotFrequency);
        Blue.Action();
        Assert.Equal(2, Anim(Blue).TriggerCount("Throw"));
    }

    [Fact]
    public void Hit_HurtsTargetPopsAndThrowerCheers()
    {
        Throw(Blue);
        Assert.Equal(Blue.MainColor, Ball.GetComponent<MeshRenderer>().material.GetColor("_MainColor"));
        var ball = Ball;
        // One second is enough for the hit. Red drops from 5 to 4, so its bar reads 4/5 = 0.8, and
        // the thrower is unhurt.
        Engine.Run(1f);
        Assert.Equal(4, Red.Health);
        Assert.Equal(5, Blue.Health);
        Assert.Equal(0.8f, Fill(h.UIs[1], "HealthBar"), 3);
        Assert.Equal(1, Anim(Red).TriggerCount("Hurt"));
        Assert.Equal(1, Anim(Blue).TriggerCount("Hit"));
        Assert.Contains("redSov", Sounds);
        Assert.Contains("pop", Sounds);
        // Unity's overloaded == reports a destroyed object as null.
        Assert.True(ball == null);
        // The thrower's cheer is delayed: absent at 1 second, present by 1.5.
        Assert.DoesNotContain("blueHa", Sounds);
        Engine.Run(0.5f);
        Assert.Contains("blueHa", Sounds);
    }

    [Fact]
    public void Balloon_PassesThroughOwner_PopsOnGroundAndAfterLifetime()
    {
        // With Red's collider off, only the thrower or the ground can stop this balloon.
        Red.Collider.enabled = false;
        Throw(Blue);
        Engine.Step();
        // Blue is moved onto its own balloon. The balloon survives and Blue keeps 5 health, so the
        // owner is ignored.
        Blue.transform.position = Ball.transform.position;
        Engine.Run(0.3f);
        Assert.True(Ball != null);
        Assert.Equal(5, Blue.Health);
        // The same balloon pops within the next 1.5 seconds, playing "pop", without hitting
        // anyone.
        Engine.Run(1.5f);
        Assert.True(Ball == null);
        Assert.Contains("pop", Sounds);

        Red.Collider.enabled = true;
        // A lifetime of 0.3 removes the balloon between 0.28 and 0.33 seconds, before it can reach
        // Red, so Red keeps 5 health.
        h.BalloonPrefab.Lifetime = 0.3f;
        Throw(Blue);
        Engine.Run(0.28f);
        Assert.True(Ball != null);
        Engine.Run(0.05f);
        Assert.True(Ball == null);
        Assert.Equal(5, Red.Health);
    }
}

public class BattleRefillTests : BattleBase
{
    /// <summary>
    /// FillPosition anchor, which shows the balloon being filled.
    /// </summary>
    Transform FillAnchor => F<Transform>(Blue, "FillPosition");

    /// <summary>
    /// Teleports Blue beside the fountain and walks forward briefly so it reaches the fountain. The
    /// assertion makes every refill test fail here if Blue's Fountain field is not the scene's
    /// fountain.
    /// </summary>
    void EnterFountain()
    {
        Blue.transform.position = new Vector3(0f, 1f, 2.5f);
        Walk(Blue, Vector3.forward, 0.4f);
        Assert.Same(h.Fountain, F<Fountain>(Blue, "Fountain"));
    }

    [Fact]
    public void Action_AtFountainFillsOneBalloonOverFillTime()
    {
        // Throwing first leaves 5 of 6 balloons, so there is room to fill one.
        Throw(Blue);
        EnterFountain();
        Blue.Action();
        Assert.Contains("filling", Sounds);
        Assert.True(Anim(Blue).GetBool("Reload"));
        Engine.Run(h.Fountain.FillTime / 2);
        // Halfway through FillTime the anchor is partly scaled up, but the count has not changed
        // yet.
        Assert.InRange(FillAnchor.localScale.x, 0.2f, 0.9f);
        Assert.Equal(5, Blue.Balloons);
        // The extra 0.02 seconds covers step rounding so the fill is certain to complete.
        Engine.Run(h.Fountain.FillTime / 2 + 0.02f);
        Assert.Equal(6, Blue.Balloons);
        Assert.Contains("filled", Sounds);
        Assert.False(Anim(Blue).GetBool("Reload"));
        Assert.False(FillAnchor.gameObject.activeSelf);
        // The sixth icon regains the main colour.
        Assert.Equal(Blue.MainColor, F<Image[]>(h.UIs[0], "Balloons")[5].color);
        // With all 6 balloons full, Action at the fountain does not start another fill.
        Blue.Action();
        Assert.False(Blue.IsFillingBalloon);
    }

    [Fact]
    public void LeavingFountain_StallsFill_AndRollCancelsIt()
    {
        Blue.Balloons = 4;
        EnterFountain();
        Blue.Action();
        // Teleported away mid-fill: the fill stays flagged but is stalled, so after twice FillTime
        // the count is still 4.
        Blue.transform.position = new Vector3(-4f, 1f, 0f);
        Engine.Run(h.Fountain.FillTime * 2);
        Assert.False(Blue.IsAtFountain);
        Assert.True(Blue.IsFillingBalloon);
        Assert.Equal(4, Blue.Balloons);

        Blue.transform.position = new Vector3(0f, 1f, 5f);
        Engine.Step();
        // Roll cancels the pending fill: the flag, the Reload bool and the fill anchor are all
        // reset, and no balloon is gained later.
        Blue.Roll();
        Assert.False(Blue.IsFillingBalloon);
        Assert.False(Anim(Blue).GetBool("Reload"));
        Assert.False(FillAnchor.gameObject.activeSelf);
        Engine.Run(h.Fountain.FillTime);
        Assert.Equal(4, Blue.Balloons);
    }
}

public class BattleAnimationEventTests : BattleBase
{
    [Fact]
    public void Events_SetPortraitToggleHandBalloonAndPlaySteps()
    {
        var model = Blue.Model.gameObject;
        var portrait = F<Image>(h.UIs[0], "PortraitCharacter");
        // First child of the hold anchor, which is the balloon shown in the hand.
        var hand = F<Transform>(Blue, "HoldPosition").GetChild(0).gameObject;
        // The portrait messages swap the UI portrait sprite for Hit, Hurt and Idle in turn.
        model.SendMessage("ShowHitPortrait");
        Assert.Equal(Blue.Portraits.Hit, portrait.sprite);
        model.SendMessage("ShowHurtPortrait");
        Assert.Equal(Blue.Portraits.Hurt, portrait.sprite);
        model.SendMessage("ShowIdlePortrait");
        Assert.Equal(Blue.Portraits.Idle, portrait.sprite);
        model.SendMessage("HideBalloon");
        Assert.False(hand.activeSelf);
        model.SendMessage("ShowBalloon");
        Assert.True(hand.activeSelf);
        // The check below only compares the distinct step clips played with step1–step4, so
        // repeats and order do not matter.
        for (int i = 0; i < 40; i++)
        {
            model.SendMessage("PlayStep");
        }
        Assert.Equal(new[] { "step1", "step2", "step3", "step4" }, Sounds.Where(s => s.StartsWith("step")).Distinct().OrderBy(s => s));
    }
}

public class BattleGodModeTests
{
    /// <summary>
    /// Builds its own scene rather than using BattleBase, so only the engine needs resetting.
    /// </summary>
    public BattleGodModeTests() => Engine.Reset();

    [Fact]
    public void FirstG_CapsHealthOnce()
    {
        SimpleHealth health = null;
        TurnOffGodMode god = null;
        Engine.Build(() =>
        {
            var go = new GameObject("Dummy");
            health = go.AddComponent<SimpleHealth>();
            god = go.AddComponent<TurnOffGodMode>();
            god.healthComponent = health;
            // Caps health at 3 when the component acts.
            god.limitHealth = 3;
        });
        Engine.Step();
        // MaxHealth starts at 100.
        Assert.Equal(100, health.MaxHealth);
        Input.PressKey(KeyCode.G);
        Engine.Step();
        // The first G press sets MaxHealth to limitHealth, 3.
        Assert.Equal(3, health.MaxHealth);
        // After restoring 100, releasing G and pressing it again leaves 100, so the cap is applied
        // only once.
        health.MaxHealth = 100;
        Input.ReleaseKey(KeyCode.G);
        Engine.Step();
        Input.PressKey(KeyCode.G);
        Engine.Step();
        Assert.Equal(100, health.MaxHealth);
    }
}
