/*
 * Tests UI panels, the UI manager and several small UI and effect components. The Panel helper
 * builds a panel inside Engine.Build and wires its four events to a shared log. It then hides the
 * panel instantly without events, so each test starts from a hidden panel and an empty log. Seen
 * gathers alpha, state and raycast blocking into one tuple for compact checks. Most tests build
 * components the same way, set private fields through Engine.Set, then step or run time and assert
 * on the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Febucci.UI;
using PellaNix.Dialogue;
using PellaNix.UI;
using PellaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using State = PellaNix.UI.UIPanel.State;

public class UITests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own log.
    /// </summary>
    readonly List<string> log = new();

    public UITests()
    {
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "h1-ui-tests");
    }

    static T Add<T>() where T : Component => new GameObject().AddComponent<T>();

    UnityEvent Logs(string s)
    {
        var e = new UnityEvent();
        e.AddListener(() => log.Add(s));
        return e;
    }

    T Panel<T>() where T : UIPanel
    {
        T p = null;
        Engine.Build(() =>
        {
            p = Add<T>();
            p.events = new UIPanel.Events
            {
                onShowStarted = Logs("show"), onShowCompleted = Logs("shown"),
                onHideStarted = Logs("hide"), onHideCompleted = Logs("hidden")
            };
        });
        // Hiding without events leaves the panel hidden while keeping the log empty. AnimPanel's
        // test counts the trigger this call fires.
        p.EventlessHideInstant();
        return p;
    }

    static (float, State, bool) Seen(UIPanel p) => (p.canvasGroup.alpha, p.state, p.canvasGroup.blocksRaycasts);

    [Fact]
    public void TweenPanelFadesInOrderAndHideKillsTheShow()
    {
        var p = Panel<TweenPanel>();
        p.Show();
        Engine.Run(0.25f);
        Assert.Equal((1f, State.Visible, true), Seen(p));
        // With false as its first argument, this call fades the panel out over 1 s. Halfway it is
        // Fading with raycasts already off, and it ends Hidden after logging hide and hidden.
        p.Show(false, false, true, 1f);
        Engine.Run(0.5f);
        Assert.Equal((State.Fading, false), (p.state, p.canvasGroup.blocksRaycasts));
        Engine.Run(0.5f);
        Assert.Equal((0f, State.Hidden, false), Seen(p));
        // A Hide during the fade-in stops the show, so the log gets "show hide hidden" with no
        // "shown".
        p.Show();
        Engine.Run(0.1f);
        p.Hide();
        Engine.Run(1f);
        Assert.Equal((0f, State.Hidden, false), Seen(p));
        Assert.Equal("show shown hide hidden show hide hidden", string.Join(" ", log));
    }

    [Fact]
    public void TweenPanelSlidesAfterTheDelay()
    {
        var p = Panel<TweenPanel>();
        (p.mode, p.slideHidePosition) = (TweenPanel.Mode.Slide, Vector3.down * 100);
        // The panel starts instantly at its slide-hidden position, y = -100.
        p.EventlessShowInstant(false);
        // The 0.5 s delay means nothing moves and nothing is logged at 0.4 s. At 1.0 s the panel
        // is halfway, y = -50, with only "show" logged, and it reaches zero by 1.5 s.
        p.Show(true, false, true, -1, 0.5f);
        Engine.Run(0.4f);
        Assert.Equal((-100f, 0), (p.rectTransform.anchoredPosition.y, log.Count));
        Engine.Run(0.6f);
        Assert.Equal((-50f, State.Fading, 1), ((float)Math.Round(p.rectTransform.anchoredPosition.y), p.state, log.Count));
        Engine.Run(0.5f);
        Assert.Equal((Vector2.zero, State.Visible), (p.rectTransform.anchoredPosition, p.state));
        p.EventlessHideInstant();
        p.Show();
        Engine.Run(0.3f);
        // A Hide issued mid-slide is still Fading 0.8 s later, with raycasts already off.
        p.Hide();
        Engine.Run(0.8f);
        Assert.Equal((State.Fading, false), (p.state, p.canvasGroup.blocksRaycasts));
    }

    [Fact]
    public void AnimPanelTriggersAndClipEventsComplete()
    {
        var p = Panel<AnimPanel>();
        var animator = p.GetComponent<Animator>();
        p.animationSpeed = 2f;
        p.Show();
        // Show passes animationSpeed to the animator's speed float and sets the show trigger. The
        // panel stays Fading until the clip sends OnShowComplete.
        Assert.Equal((2f, true, State.Fading), (animator.GetFloat("speed"), animator.IsTriggerSet("show"), p.state));
        p.gameObject.SendMessage("OnShowComplete");
        Assert.True(p.IsVisible && p.canvasGroup.blocksRaycasts);
        p.HideInstant();
        p.gameObject.SendMessage("OnHideComplete");
        // The helper's eventless hide fired hideInstant once, and HideInstant fired it again,
        // giving 2.
        Assert.Equal((2, State.Hidden, false), (animator.TriggerCount("hideInstant"), p.state, p.canvasGroup.blocksRaycasts));
        Assert.Equal(new[] { "show", "shown", "hide", "hidden" }, log);
    }

    [Fact]
    public void UIManagerRoutesById()
    {
        TweenPanel a = Panel<TweenPanel>(), b = Panel<TweenPanel>(), c = null;
        UIManager m = null;
        TMP_Text score = null, go = null;
        Engine.Build(() =>
        {
            m = Add<UIManager>();
            m.panels["a"] = new UIManager.PanelRef { panel = a, visibleOnStart = true };
            m.panels["b"] = new UIManager.PanelRef { panel = b };
            m.panels["c"] = new UIManager.PanelRef { panel = c = Add<TweenPanel>(), visibleOnStart = true };
            m.labels["s"] = new UIManager.LabelRef { prefix = "Score", label = score = Add<TextMeshProUGUI>() };
            m.buttons["go"] = new UIManager.ButtonRef { button = Add<Button>(), prefix = "", label = go = Add<TextMeshProUGUI>() };
        });
        // Panels marked visibleOnStart are shown instantly with no events, and the others are
        // hidden, so the log stays empty.
        Assert.Equal(((1f, State.Visible, true), (0f, State.Hidden, false), 0), (Seen(a), Seen(b), log.Count));
        Assert.Equal((1f, State.Visible, true), Seen(c));
        m.ShowPanel("b");
        // Toggling a visible panel hides it.
        m.TogglePanel("a");
        Engine.Run(0.5f);
        Assert.Equal((State.Hidden, State.Visible, b), (m.GetPanel("a").state, b.state, m.GetPanel("b")));
        // The label text is the prefix, a space, then the value, so "Score" and 5 give "Score 5".
        m.SetLabelText("s", 5);
        Assert.Equal("Score 5", score.text);
        // The text is trimmed to "now". The later call without text changes only interactable and
        // keeps the label.
        m.SetButtonParams("go", false, " now ");
        m.SetButtonParams("go", true);
        Assert.Equal((true, "now"), (m.buttons["go"].button.interactable, go.text));
        var second = Add<UIManager>();
        Engine.Step();
        m.QuitGame();
        // The second UIManager destroys itself after one step, leaving m as the instance. QuitGame
        // only flags a quit request.
        Assert.True(!second && UIManager._Instance == m && Application.QuitRequested);
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        // An unknown id prints "Panel not found." instead of throwing.
        m.ShowPanel("x");
        Console.SetOut(stdout);
        Assert.Contains("Panel not found.", output.ToString());
    }

    [Fact]
    public void IrisWipeOpensThenClosesAndRaisesOnCloseIn()
    {
        IrisWipe wipe = null;
        Camera cam = null;
        int closed = 0;
        Engine.Build(() =>
        {
            Add<UtilityManager>();
            wipe = Add<IrisWipe>();
            wipe.iris = Add<RectTransform>();
            (wipe.onCloseIn = new UnityEvent()).AddListener(() => closed++);
            Engine.Set(wipe, "eventCamera", cam = Add<Camera>());
            cam.transform.position = new Vector3(-2, -1, -10);
            Engine.Set(wipe, "target", Add<Transform>());
            Engine.Set(wipe, "openOnStart", true);
        });
        var iris = wipe.iris;
        var group = wipe.GetComponent<CanvasGroup>();
        Engine.Step();
        // With openOnStart, the first step shows the group, blocks raycasts and starts the iris at
        // zero scale.
        Assert.Equal((1f, true, Vector3.zero), (group.alpha, group.blocksRaycasts, iris.localScale));
        Engine.Run(0.6f);
        // The iris centres on the target's screen point, measured from (960, 540). The target sits
        // at the origin and the camera is offset so that point is not the centre.
        var focus = (Vector2)cam.WorldToScreenPoint(Vector3.zero) - new Vector2(960, 540);
        Assert.Equal(focus, iris.anchoredPosition);
        Engine.Run(1f);
        Assert.Equal((Vector3.one * 1.5f, 0), (iris.localScale, closed));
        wipe.Wipe();
        // Wipe closes from the open state, keeping the focus and starting at scale 1.5.
        Assert.Equal((focus, Vector3.one * 1.5f), (iris.anchoredPosition, iris.localScale));
        Engine.Run(1.9f);
        Assert.Equal((Vector3.one * 0.1f, 0), (iris.localScale, closed));
        Engine.Run(0.7f);
        // onCloseIn fires once, only when the scale reaches zero. At 0.1 scale it has not fired
        // yet.
        Assert.Equal((Vector3.zero, 1), (iris.localScale, closed));
        wipe.InstantShow(false);
        Assert.Equal((0f, false, Vector3.one * 1.5f), (group.alpha, group.blocksRaycasts, iris.localScale));
    }

    [Fact]
    public void SliderReportsChangesAndShowValueIsQuiet()
    {
        UnityEngine.UI.Slider ui = null;
        PellaNix.UI.Slider s = null;
        Engine.Build(() =>
        {
            s = Add<PellaNix.UI.Slider>();
            Engine.Set(s, "id", "music");
            Engine.Set(s, "slider", ui = s.gameObject.AddComponent<UnityEngine.UI.Slider>());
            (s.onSliderValueChanged = new UnityEvent<string, float>()).AddListener((id, v) => log.Add(id + v));
        });
        ui.value = 0.5f;
        // ShowValue moves the UI slider without changing Value or raising the change event.
        s.ShowValue(0.8f);
        Assert.Equal((0.8f, 0.5f), (ui.value, s.Value));
        Assert.Equal(new[] { "music" + 0.5f }, log);
        s.gameObject.SetActive(false);
        // After disabling and re-enabling the object, slider changes still update Value.
        s.gameObject.SetActive(true);
        ui.value = 0.2f;
        Assert.Equal(0.2f, s.Value);
    }

    [Theory]
    [InlineData(typeof(MultiImageButton))]
    [InlineData(typeof(MultiImageSelectable))]
    public void MultiImageTintsListedGraphicsPerState(Type type)
    {
        Image a = null, b = null;
        Selectable sel = null;
        Engine.Build(() =>
        {
            sel = (Selectable)new GameObject().AddComponent(type);
            Engine.Set(sel.GetComponent<MultiImageTargetGraphics>(), "targetGraphics", new Graphic[] { a = Add<Image>(), b = Add<Image>() });
            sel.colors = new ColorBlock { highlightedColor = Color.red, pressedColor = Color.green, selectedColor = Color.blue, disabledColor = Color.gray, fadeDuration = 0.2f };
        });
        void Shows(Color c)
        {
            // One step is too early: the tint only reaches the state colour on both images after
            // the 0.2 s fadeDuration.
            Engine.Step();
            Assert.NotEqual(c, a.tint);
            Engine.Run(0.2f);
            Assert.Equal((c, c), (a.tint, b.tint));
        }
        sel.OnPointerEnter();
        Shows(Color.red);
        sel.OnPointerDown();
        Shows(Color.green);
        sel.OnPointerUp();
        Shows(Color.blue);
        sel.interactable = false;
        Shows(Color.gray);
    }

    [Fact]
    public void AudioTween3DFadesAndKillsTheOldFade()
    {
        AudioTween3D t = null, far = null;
        Engine.Build(() =>
        {
            t = Add<AudioSource>().gameObject.AddComponent<AudioTween3D>();
            far = Add<AudioSource>().gameObject.AddComponent<AudioTween3D>();
            (t.maxDistance, t.tweenTime, far.maxDistance, far.startAtMin) = (11f, 1f, 11f, false);
        });
        var src = t.GetComponent<AudioSource>();
        Engine.Step();
        // By default the source starts at min distance 0, while the one with startAtMin false
        // starts at maxDistance 11.
        Assert.Equal((0f, 11f), (src.minDistance, far.GetComponent<AudioSource>().minDistance));
        t.Fade(true);
        Engine.Run(1f);
        Assert.Equal(11f, src.minDistance);
        // A second Fade(true) is cut off by Fade(false) with a 0.2 s tween. The distance ends at
        // 0, so the older fade does not override the newer one.
        t.Fade(true);
        Engine.Run(0.1f);
        t.tweenTime = 0.2f;
        t.Fade(false);
        Engine.Run(1f);
        Assert.Equal(0f, src.minDistance, 3);
    }

    [Fact]
    public void EmissionColorScalesAndSetsIntensityAtTheEnd()
    {
        var source = new Material();
        source.SetColor("_EmissionColor", new Color(0.5f, 0.25f, 0f, 1f));
        var e = new EmissionColor { renderer = Add<MeshRenderer>(), sourceMaterial = source };
        e.Init();
        float start = e.intensity;
        e.TweenValue(start + 1f, 1f);
        Engine.Step();
        // Right after the tween starts, the instance colour still equals the source red, 0.5.
        Assert.Equal(0.5f, e.renderer.materials[0].GetColor("_EmissionColor").r, 1);
        Engine.Run(0.5f);
        // Intensity is written only at the end. Over the tween, a rise of 1 in intensity doubles
        // the colour from (0.5, 0.25, 0) to (1, 0.5, 0).
        Assert.Equal(start, e.intensity);
        Engine.Run(0.5f);
        Assert.Equal((new Color(1f, 0.5f, 0f, 1f), start + 1f), (e.renderer.materials[0].GetColor("_EmissionColor"), e.intensity));
    }

    [Fact]
    public void AutoFillFillsOverHoldTimeAndResets()
    {
        AutoFill fill = null;
        Image image = null;
        Engine.Build(() =>
        {
            var view = Add<TextBoxView>();
            // The TextBoxView is disabled, and its private fields give the fill a 2 s hold time
            // with auto-advance on.
            view.enabled = false;
            Engine.Set(view, "textBoxLabel", Add<TextMeshProUGUI>());
            Engine.Set(view, "optionsContainer", view.transform);
            Engine.Set(view, "useAutoAdvance", true);
            Engine.Set(view, "holdLineTime", 2f);
            fill = Add<AutoFill>();
            fill.transform.SetParent(view.transform);
            Engine.Set(fill, "fillImage", image = fill.gameObject.AddComponent<Image>());
        });
        fill.ResetFill();
        fill.StartFill();
        Engine.Run(1f);
        // With that 2 s hold time, the fill is expected to reach 0.75 after 1 s.
        Assert.Equal(0.75f, image.fillAmount, 2);
        // ResetFill stops the fill as well as clearing it, so it stays at 0 through the next 2 s.
        fill.ResetFill();
        Engine.Run(2f);
        Assert.Equal(0f, image.fillAmount);
    }

    [Fact]
    public void AutoAdvanceToggleProgressRules()
    {
        AutoAdvanceToggle adv = null;
        Image image = null;
        Toggle toggle = null;
        // The stored preference of 1 makes the toggle start on.
        PlayerPrefs.SetInt("autoAdvanceOn", 1);
        Engine.Build(() =>
        {
            adv = Add<AutoAdvanceToggle>();
            Engine.Set(adv, "progressImage", image = adv.gameObject.AddComponent<Image>());
            Engine.Set(adv, "typewriter", Add<TextMeshProUGUI>().gameObject.AddComponent<TypewriterByCharacter>());
            (adv.onProgressCompleted = new UnityEvent()).AddListener(() => log.Add("done " + image.fillAmount));
            toggle = adv.GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(adv.OnToggle);
            toggle.onValueChanged.AddListener(adv.SaveState);
        });
        Engine.Step();
        Assert.True(adv.IsOn);
        adv.Reset();
        adv.StartProgress(1f);
        Engine.Run(0.5f);
        Assert.Equal(0.5f, image.fillAmount, 2);
        toggle.isOn = false;
        // Turning the toggle off clears the fill, saves 0 to PlayerPrefs and raises no completion.
        Engine.Run(1f);
        Assert.Equal((0f, 0, 0), (image.fillAmount, PlayerPrefs.GetInt("autoAdvanceOn", -1), log.Count));
        toggle.isOn = true;
        Engine.Run(1f);
        // Turning it back on runs progress to completion. The event sees a fill of 1, then the
        // fill resets and progress ends.
        Assert.Equal(("done 1", 0f, false), (log[0], image.fillAmount, adv.InProgress));
        adv.StartProgress(1f);
        // Skip clears the fill and marks the progress skipped.
        adv.Skip();
        Assert.Equal((0f, true), (image.fillAmount, adv.Skipped));
        adv.StartProgress(1f);
        Engine.Run(1f);
        // Progress started after a skip raises no second completion event.
        Assert.Single(log);
    }
}
