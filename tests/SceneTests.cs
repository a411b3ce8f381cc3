/*
 * Exercises scene switching and scene-load hooks through xUnit tests driven by the Engine helper.
 * SceneTransitionTests registers a Menu scene whose factory builds a TransitionManager with fade,
 * animated and none transitions plus a debug button prefab, and a Battle scene that only adds a
 * marker. Start loads Menu and keeps the first manager built. Each test then calls GoToScene or
 * related members, advances time with Engine.Run, and checks fade alpha, raycast blocking, the
 * loading flag and the current scene name. SceneLoadTests covers actions queued on OnSceneLoaded
 * and a battle restart through GameManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaNix.Dialogue;
using PellaNix.SceneManagement;
using PellaNix.Utilities;
using TMPro;
using TORTALIN.Transitions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TORTALIN.Transitions.TransitionManager;

public class SceneTransitionTests
{
    TransitionManager tm;
    /// <summary>
    /// Every time the Menu factory runs it appends here, so loading Menu a second time adds a
    /// second entry that later tests inspect.
    /// </summary>
    readonly List<TransitionManager> built = new List<TransitionManager>();
    GameObject cover;
    /// <summary>
    /// Manager reads this field when the Menu factory runs, so Start has to set it before
    /// LoadScene.
    /// </summary>
    bool debug;

    public SceneTransitionTests()
    {
        Engine.Reset();
        Engine.RegisterScene("Assets/Scenes/Menu.unity", () => built.Add(Manager()));
        Engine.RegisterScene("Assets/Scenes/Battle.unity", () => new GameObject("BattleMarker"));
    }

    void Start(bool debug = false)
    {
        // Order matters: debug is stored first, and built[0] only exists once the load has run the
        // Menu factory.
        this.debug = debug;
        SceneManager.LoadScene("Menu");
        tm = built[0];
        Engine.Step();
    }

    TransitionManager Manager()
    {
        var go = new GameObject("Transitions");
        var t = go.AddComponent<TransitionManager>();
        // The manager shows or hides this child by debug mode, and the debug tests find it by
        // name.
        Child(go, "Debug");
        t.fadeCanvasGroup = Child(go, "Fade").AddComponent<CanvasGroup>();
        // The fade starts transparent and lets clicks through, which is the resting state tests
        // expect after every finished transition.
        t.fadeCanvasGroup.alpha = 0f;
        t.fadeCanvasGroup.blocksRaycasts = false;
        // With a 0.5 s fade, the first test expects alpha between 0.5 and 0.9 at 0.25 s into the
        // fade-out.
        t.defaultTransition = new TransitionData { id = "default", mode = Mode.Fade, fadeTime = 0.5f };
        cover = Child(go, "Cover");
        cover.AddComponent<AnimatedTransition>();
        // The Animator is read after AnimatedTransition is added, and the animated test drives
        // this same object with clip messages.
        t.transitions.Add(new TransitionData { id = "animated", mode = Mode.Animated, animator = cover.GetComponent<Animator>() });
        t.transitions.Add(new TransitionData { id = "none", mode = Mode.None });
        // The prefab needs a Button and a TMP label child, because the debug test reads both on
        // each cloned button.
        var prefab = Engine.Prefab("DebugButton");
        var b = prefab.AddComponent<TransitionDebugButton>();
        b.button = prefab.GetComponent<Button>();
        b.label = Child(prefab, "Label").AddComponent<TextMeshProUGUI>();
        t.debugButtonPrefab = b;
        t.debug = debug;
        return t;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    CanvasGroup Fade => tm.fadeCanvasGroup;

    [Fact]
    public void GoToSceneFadesOutLoadsWhenCoveredAndFadesBackIn()
    {
        Start();
        var calls = new List<string>();
        var progress = new List<float>();
        tm.unityEvents.onSceneLoadStart.AddListener(() => calls.Add("start"));
        tm.unityEvents.onSceneLoadEnd.AddListener(() => calls.Add("end"));
        tm.unityEvents.onSceneLoadProgress.AddListener(progress.Add);
        // The alpha is recorded when the handler runs, so the entry "loaded at 1" shows the scene
        // swaps only once the screen is fully covered.
        tm.onSceneLoadedTemp += () => calls.Add("loaded at " + Fade.alpha);
        tm.onSceneChangedTemp += () => calls.Add("changed");

        tm.GoToScene("Battle");
        Assert.True(Fade.blocksRaycasts);
        Engine.Run(0.25f);
        Assert.InRange(Fade.alpha, 0.5f, 0.9f);
        Assert.Equal("Menu", tm.CurrentSceneName);
        // Load progress is expected to top out at 0.9 while the fade-out is still running.
        Assert.Equal(0.9f, progress.Max(), 3);
        Engine.Run(0.9f);

        Assert.Equal(0f, Fade.alpha);
        Assert.False(Fade.blocksRaycasts);
        Assert.False(tm.loadingScene);
        Assert.Equal("Battle", tm.CurrentSceneName);
        Assert.Equal(progress.OrderBy(p => p), progress);
        tm.GoToScene("Menu");
        Engine.Run(1.5f);
        // The Temp handlers appear only in the first transition, so after one use they no longer
        // fire; the UnityEvents keep firing on the second transition.
        Assert.Equal(new[] { "start", "loaded at 1", "end", "changed", "start", "end" }, calls);
    }

    [Fact]
    public void GoToSceneIgnoresUnknownScenesAndRequestsDuringALoadAndFallsBackToTheDefault()
    {
        Start();
        int starts = 0;
        tm.unityEvents.onSceneLoadStart.AddListener(() => starts++);

        // An unregistered scene starts no load at all.
        tm.GoToScene("Nowhere");
        Assert.False(tm.loadingScene);
        // The unknown transition id still loads Battle, so it falls back to the default fade. The
        // Menu request made during that load is dropped, and starts stays 1.
        tm.GoToScene("Battle", "swirl");
        tm.GoToScene("Menu");
        Assert.True(Fade.blocksRaycasts);
        Engine.Run(1.5f);

        Assert.Equal("Battle", tm.CurrentSceneName);
        Assert.Equal(1, starts);
    }

    [Fact]
    public void AnimatedTransitionWaitsForItsClipEvents()
    {
        Start();
        var anim = cover.GetComponent<Animator>();

        tm.GoToScene("Battle", "animated");
        // The animated transition shows the cover and sets the loading bool, then holds the scene
        // until the clip's OnTransitionEnter message arrives.
        Assert.True(cover.activeSelf && anim.GetBool("loading"));
        Engine.Run(1f);
        Assert.Equal("Menu", tm.CurrentSceneName);
        cover.SendMessage("OnTransitionEnter");
        Engine.Run(0.1f);
        Assert.Equal("Battle", tm.CurrentSceneName);
        Assert.False(anim.GetBool("loading"));
        // After the swap the bool is cleared, but loading stays true until OnTransitionExit hides
        // the cover.
        Assert.True(tm.loadingScene);
        cover.SendMessage("OnTransitionExit");

        Assert.False(cover.activeSelf);
        Assert.False(tm.loadingScene);
    }

    [Fact]
    public void NoneTransitionChangesSceneWithNoCover()
    {
        Start();

        tm.GoToScene("Battle", "none");
        Engine.Run(0.1f);

        Assert.Equal("Battle", tm.CurrentSceneName);
        Assert.False(tm.loadingScene);
        Assert.Equal(0f, Fade.alpha);
        Assert.False(Fade.blocksRaycasts);
    }

    [Fact]
    public void LoadConditionsHoldTheRevealUntilAllAreMet()
    {
        Start();
        tm.GoToScene("Battle");
        // Conditions are added after the request. Battle still loads, but the fade-in is held
        // back.
        tm.AddSceneLoadCondition("a");
        tm.AddSceneLoadCondition("b");
        Engine.Run(1.5f);
        Assert.Equal("Battle", tm.CurrentSceneName);

        tm.SetSceneLoadCondition("a");
        // Setting an id that was never added does not count toward any pending condition.
        tm.SetSceneLoadCondition("c");
        Engine.Run(1f);
        Assert.Equal(1f, Fade.alpha);
        tm.SetSceneLoadCondition("b");
        Engine.Run(1f);
        Assert.Equal(0f, Fade.alpha);
        Assert.False(tm.loadingScene);

        // Conditions met before the new scene loads reveal it at once.
        tm.GoToScene("Menu");
        tm.AddSceneLoadCondition("a");
        tm.SetSceneLoadCondition("a");
        Engine.Run(1.5f);

        Assert.Equal(("Menu", 0f), (tm.CurrentSceneName, Fade.alpha));
        Assert.False(tm.loadingScene);
    }

    [Fact]
    public void DebugShowsOneButtonPerBuildSceneThatLoadsIt()
    {
        // This second path shares the name Battle, and the test expects only one Battle button.
        Engine.RegisterScene("Assets/Scenes/Old/Battle.unity", () => { });
        Start(debug: true);
        var debugChild = tm.transform.Find("Debug");
        var buttons = debugChild.GetComponentsInChildren<TransitionDebugButton>(true);

        Assert.True(debugChild.gameObject.activeSelf);
        Assert.Equal(new[] { "Load Menu", "Load Battle" }, buttons.Select(b => b.label.text));
        buttons[1].button.OnPointerClick();
        Engine.Run(1.5f);
        Assert.Equal("Battle", tm.CurrentSceneName);
    }

    [Fact]
    public void DebugOffHidesTheDebugChild()
    {
        Start();

        Assert.False(tm.transform.Find("Debug").gameObject.activeSelf);
        Assert.Empty(tm.GetComponentsInChildren<TransitionDebugButton>(true));
    }

    [Fact]
    public void ManagerSurvivesLoadsAndASecondOneDestroysItself()
    {
        Start();
        tm.GoToScene("Battle");
        Engine.Run(1.5f);
        tm.GoToScene("Menu");
        Engine.Run(1.5f);

        Assert.Equal("Menu", tm.CurrentSceneName);
        // The first manager outlives both loads and stays the instance. The copy built by the
        // second Menu load compares equal to null because it was destroyed.
        Assert.True(tm != null);
        Assert.Same(tm, TransitionManager._instance);
        Assert.Equal(2, built.Count);
        Assert.True(built[1] == null);
    }

    [Fact]
    public void YarnGoToSceneHandsTheSceneAndTransitionOverAfterTheDelay()
    {
        Start();
        // A UtilityManager is created before the Yarn command is used.
        new GameObject("Utilities").AddComponent<UtilityManager>();

        // With a 0.5 s delay nothing is loading at 0.45 s. By 0.55 s the animated transition has
        // started.
        YarnUtils.GoToScene("Battle", 0.5f, "animated");
        Engine.Run(0.45f);
        Assert.False(tm.loadingScene);
        Engine.Run(0.1f);

        Assert.True(tm.loadingScene);
        Assert.True(cover.GetComponent<Animator>().GetBool("loading"));
    }
}

public class SceneLoadTests
{
    public SceneLoadTests()
    {
        Engine.Reset();
        // A unique temp folder per test instance keeps saved data from leaking between tests.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "h5-scene-" + Guid.NewGuid().ToString("N"));
    }

    [Fact]
    public void OnSceneLoadedRunsQueuedActionsOnceAtTheNextSceneChange()
    {
        Engine.RegisterScene("Assets/Scenes/Menu.unity", () => { });
        Engine.RegisterScene("Assets/Scenes/Battle.unity", () => { });
        var loaded = new GameObject("OnSceneLoaded").AddComponent<OnSceneLoaded>();
        // The queued action must run exactly once across two loads, and "Hello!" must be printed
        // once. Console output is captured and then restored in finally even if a load throws.
        Engine.Step();
        int runs = 0;
        loaded.QueueAction(() => runs++);
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        try
        {
            SceneManager.LoadScene("Battle");
            SceneManager.LoadScene("Menu");
        }
        finally
        {
            Console.SetOut(stdout);
        }

        Assert.Equal(1, runs);
        Assert.Equal(1, output.ToString().Split('\n').Count(l => l.Trim() == "Hello!"));
        Assert.True(loaded != null);
    }

    [Fact]
    public void RestartReloadsTheBattleWithFullHealthAndBalloons()
    {
        Engine.RegisterScene(BattleScene.Path, () => BattleScene.Build());
        SceneManager.LoadScene("Battle");
        Engine.Step();
        var blue = BattleScene.Current.Players[0];
        // The damage and the ExecuteThrow message leave the player below base health and down a
        // balloon before the restart.
        blue.Hurt(BattleScene.Current.BalloonPrefab);
        blue.Action();
        blue.Model.gameObject.SendMessage("ExecuteThrow");
        Assert.True(blue.Health < blue.BaseHealth && blue.Balloons < blue.MaxBalloons);

        GameManager._Instance.Restart();
        Engine.Step();

        var again = BattleScene.Current.Players[0];
        // Restart reloads the scene, so the old player is destroyed and a fresh one starts at full
        // health and balloons, with the new game bound to the GameManager instance.
        Assert.True(blue == null);
        Assert.Same(BattleScene.Current.Game, GameManager._Instance);
        Assert.Equal((again.BaseHealth, again.MaxBalloons), (again.Health, again.Balloons));
    }
}
