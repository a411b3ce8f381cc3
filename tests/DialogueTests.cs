/*
 * Builds a dialogue UI around a Yarn DialogueRunner entirely in code, then drives dialogues by
 * starting nodes, pressing continue and advancing simulated time. DialogueScene creates
 * characters, the manager, a tweened text panel with typewriter, skip and continue buttons and an
 * options list. It wires typewriter and panel events to the text box and skip input, then runs an
 * optional setup callback before registering views. Tests check label text, visibility, option
 * navigation, auto-advance, audio, animators, the log, fades, commands and scene loading. Build
 * must finish and one Step must run before any dialogue starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Febucci.UI;
using PellaNix.Audio;
using PellaNix.Dialogue;
using PellaNix.UI;
using PellaNix.Utilities;
using TMPro;
using TORTALIN.Transitions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;
using static DialogueScene;
using B = PellaNix.Dialogue.TextBoxView.CharacterNameMode;

public class DialogueScene
{
    /// <summary>
    /// Three nodes. Start has three lines, the first tagged anim:wave. Other has one line. Ask has
    /// a prompt with bold markup and three options, the Blue one guarded by &lt;&lt;if
    /// false&gt;&gt; so it is unavailable.
    /// </summary>
    public const string Script = "title: Start\n---\nbob: Hi #anim:wave\nbob: Again\nann: Yo\n===\ntitle: Other\n---\nann: Other\n===\n"
        + "title: Ask\n---\nbob: Pick <b>one</b>\n-> Red\n    bob: Chose red\n-> Blue <<if false>>\n    bob: Blue\n-> Green\n    bob: Chose green\n===";
    public DialogueManager M;
    public DialogueRunner R;
    public Characters C;
    public TextBoxView Box;
    public TweenPanel Panel;
    public TMP_Text Label, Name, Prev;
    public TypewriterByCharacter Tw;
    public InputSkip Skip;
    public GameObject Inputs, Options;
    public CanvasGroup List;
    public List<DialogueViewBase> Views = new();

    /// <summary>
    /// Creates a named GameObject, optionally parented, and returns an existing T if the object
    /// already has one. Transform always exists, so Add&lt;Transform&gt; just returns it.
    /// </summary>
    public static T Add<T>(string name, Component parent = null) where T : Component
    {
        var g = new GameObject(name);
        if (parent) g.transform.SetParent(parent.transform);
        return g.GetComponent<T>() ?? g.AddComponent<T>();
    }

    public DialogueScene(string script = Script, Action<DialogueScene> setup = null)
    {
        // Build runs inside Engine.Build, and one Step follows so Start has run on every
        // component.
        Engine.Build(() => Build(script, setup));
        Engine.Step();
    }

    void Build(string script, Action<DialogueScene> setup)
    {
        Add<UtilityManager>("Utils");
        C = Add<Characters>("Dialogue");
        // The first character has a portrait sprite and one voice clip name; the second has an
        // empty portrait and no clips. Lookup tests rely on this difference.
        C.characters["bob"] = new Character { name = "Bob", color = Color.red, portrait = new() { sprite = new Sprite() }, voice = new() { clips = new() { "b1" } } };
        C.characters["ann"] = new Character { name = "Ann", color = Color.blue, portrait = new(), voice = new() { clips = new() } };
        M = C.gameObject.AddComponent<DialogueManager>();
        R = C.GetComponent<DialogueRunner>();
        R.SetScript(script);
        Panel = Add<TweenPanel>("Box", C);
        // onShowCompleted is created here so the listener at the end of Build can be attached.
        Panel.events = new() { onShowCompleted = new() };
        Box = Panel.gameObject.AddComponent<TextBoxView>();
        Label = Add<TextMeshProUGUI>("Text", Panel);
        Tw = Label.gameObject.AddComponent<TypewriterByCharacter>();
        Name = Add<TextMeshProUGUI>("Name", Panel);
        Prev = Add<TextMeshProUGUI>("Prev", Panel);
        Options = Add<Transform>("Options", Panel).gameObject;
        // Options container; its CanvasGroup alpha shows whether the options list is faded out.
        List = Add<CanvasGroup>("List", Options.transform);
        Skip = Add<InputSkip>("Input", Panel);
        Skip.Skip = new() { button = Add<Button>("Skip", Skip) };
        Skip.Continue = new() { button = Add<Button>("Continue", Skip) };
        Inputs = Add<Transform>("Inputs").gameObject;
        // Sets the text box's fields by name. InText mode puts the speaker's name in front of the
        // line, giving texts such as "Bob: Hi".
        Set(Box, ("textBoxLabel", Label), ("characterNameLabel", Name), ("previousLineLabel", Prev), ("optionsParent", Options),
            ("optionsContainer", List.transform), ("optionPrefab", Engine.Prefab("Option").AddComponent<OptionView>()), ("useOptions", true), ("characterNameMode", B.InText));
        Set(M, ("textBox", Box), ("inputObjects", new List<GameObject> { Inputs }));
        Engine.Set(Skip, "skipButtonName", "Submit");
        // Wiring: a fully shown line notifies the box and skip input, typing start notifies skip,
        // the panel's show completion displays the current line, and Continue advances the box.
        // The line text therefore appears only after the panel has finished showing.
        Tw.onTextShowed.AddListener(Box.OnLineShowed);
        Tw.onTextShowed.AddListener(Skip.OnLineCompleted);
        Tw.onTypewriterStart.AddListener(Skip.OnLineStarted);
        Panel.events.onShowCompleted.AddListener(Box.DisplayCurrentLine);
        Skip.Continue.button.onClick.AddListener(Box.Continue);
        Views.Add(Box);
        // setup runs before dialogueViews is assigned, so views it adds to Views are registered
        // with the runner.
        setup?.Invoke(this);
        R.dialogueViews = Views.ToArray();
    }

    public static void Set(object o, params (string, object)[] fields)
    {
        foreach (var (f, v) in fields) Engine.Set(o, f, v);
    }

    /// <summary>
    /// Turns on the text box's typewriter.
    /// </summary>
    public void Typewriter() => Engine.Set(Box, "useTypewriter", true);

    /// <summary>
    /// Starts the node, then runs time (0.5 seconds by default) so the panel shows and the first
    /// line is displayed.
    /// </summary>
    public void Begin(float time = 0.5f, string node = "Start")
    {
        M.StartDialogue(node);
        Engine.Run(time);
    }

    public void Next(float time = 0.1f)
    {
        Box.Continue();
        Engine.Run(time);
    }

    public void Finish()
    {
        // Continues in 0.3-second steps until the runner stops, with a cap of 20 so a dialogue
        // that never ends cannot loop forever.
        for (int i = 0; i < 20 && R.IsDialogueRunning; i++) Next(0.3f);
    }

    /// <summary>
    /// Builds a SoundManager with music, sfx and voice players, each given a main AudioSource, with
    /// volume saving off. Its lists hold one 60-second music clip, one 1-second effect and a
    /// 0.05-second voice blip.
    /// </summary>
    public static SoundManager Sound()
    {
        var sm = Add<SoundManager>("Sound");
        Engine.Set(sm, "saveVolume", false);
        var m = sm.musicPlayer = Add<MusicPlayer>("Music", sm);
        m.fadeSource = m.gameObject.AddComponent<AudioSource>();
        sm.sfxPlayer = Add<SFXPlayer>("Sfx", sm);
        sm.voicePlayer = Add<SFXPlayer>("Voice", sm);
        foreach (var p in new AudioPlayer[] { m, sm.sfxPlayer, sm.voicePlayer }) p.mainSource = p.gameObject.AddComponent<AudioSource>();
        sm.musicList = new() { ["theme"] = new() { clip = new AudioClip("theme", 60) } };
        sm.sfxList = new() { ["hit"] = new() { clip = new AudioClip("hit", 1) } };
        sm.voiceList = new() { ["bob"] = new() { clips = new() { new AudioClip("blip", 0.05f) } } };
        return sm;
    }
}

public class DialogueFlowTests
{
    public DialogueFlowTests() => Engine.Reset();

    [Fact]
    public void Start_Force_Unskippable_EndListener_Logs()
    {
        var s = new DialogueScene();
        // Console output is captured to check the start and end log messages, and restored before
        // asserting.
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        s.Inputs.SetActive(false);
        // An unknown node does not start anything.
        s.M.StartDialogue("Nope");
        Assert.False(s.R.IsDialogueRunning);
        var obj = Add<DialogueObject>("Npc");
        obj.SetNode("Start");
        obj.StartDialogue();
        // A DialogueObject can start a node, and starting re-enables the input objects hidden just
        // before.
        Assert.True(s.R.IsDialogueRunning && s.Inputs.activeSelf);
        // StartDialogue while one is running is ignored, and forcing an unknown node also leaves
        // Start running. Forcing a valid node replaces the current dialogue.
        s.M.StartDialogue("Other");
        s.M.ForceStartDialogue("Nope");
        Engine.Run(0.5f);
        Assert.Equal("Bob: Hi", s.Label.text);
        s.M.ForceStartDialogue("Other");
        Engine.Run(0.5f);
        Assert.Equal("Ann: Other", s.Label.text);
        s.Finish();
        Console.SetOut(old);
        Assert.Matches("(?s)Dialogue started.*Dialogue ended", log.ToString());
        int ends = 0;
        // The listener increments, starts Other and adds a second listener worth 10. After the
        // unskippable run and the later runs the total is exactly 11, so each listener fires once.
        s.M.AddDialogueEndListener(() => { ends++; s.M.StartDialogue("Other"); s.M.AddDialogueEndListener(() => ends += 10); });
        s.M.StartUnskippableDialogue("Other");
        // Unskippable dialogue hides the input objects until it ends.
        Assert.False(s.Inputs.activeSelf);
        s.Finish();
        Assert.True(s.Inputs.activeSelf);
        s.M.StartDialogue("Other");
        s.Finish();
        Assert.Equal(11, ends);
    }

    [Fact]
    public void TextBox_PanelThenLine_NameInTextOrLabel_Advance_EndHides()
    {
        var s = new DialogueScene();
        s.M.StartDialogue("Start");
        // The label stays empty until the panel has finished showing.
        Assert.Equal("", s.Label.text);
        Engine.Run(0.5f);
        Assert.Equal((true, "Bob: Hi"), (s.Panel.IsVisible, s.Label.text));
        s.Next();
        Assert.Equal("Bob: Again", s.Label.text);
        // In label mode the name moves to the Name label, tinted with the character's colour, and
        // the line text loses its prefix.
        s.Box.SetCharacterNameMode(B.InLabel);
        s.M.ForceAdvanceDialogue();
        Engine.Run(0.1f);
        Assert.Equal(("Yo", "Ann", Color.blue), (s.Label.text, s.Name.text, s.Name.color));
        s.Next(0.5f);
        // After the last line the runner stops and the panel fades to alpha 0.
        Assert.Equal((false, 0f), (s.R.IsDialogueRunning, s.Panel.canvasGroup.alpha));
    }

    /// <summary>
    /// Pressing and releasing take one step each, so the input sees a full press.
    /// </summary>
    static void Tap()
    {
        Input.Press("Submit");
        Engine.Step();
        Input.Release("Submit");
        Engine.Step();
    }

    [Fact]
    public void Typewriter_AndSkipButton_TypingLineShownWholeFirst()
    {
        var s = new DialogueScene(setup: x => x.Typewriter());
        int skips = 0;
        s.Skip.Skip.button.onClick.AddListener(() => skips++);
        // Of the two taps, one comes before the dialogue begins; together they produce exactly one
        // skip click.
        Tap();
        s.Begin(0.3f);
        Tap();
        Assert.Equal((1, true, false), (skips, s.Skip.Skip.IsActive, s.Skip.Continue.IsActive));
        // Mid-typing, between 1 and 6 of the 7 characters of "Bob: Hi" are visible.
        Assert.True(s.Tw.isShowingText && s.Tw.VisibleCharacters is > 0 and < 7);
        Engine.Run(0.3f);
        Assert.Equal((false, 7), (s.Tw.isShowingText, s.Tw.VisibleCharacters));
        // A tap on a fully shown line moves on to the next line.
        Tap();
        Assert.Equal("Bob: Again", s.Label.text);
        // Continue during typing reveals the whole line first: all 10 characters of "Bob: Again".
        s.Box.Continue();
        Assert.Equal((false, 10), (s.Tw.isShowingText, s.Tw.VisibleCharacters));
        Engine.Run(0.05f);
        Assert.Equal("Ann: Yo", s.Label.text);
    }

    /// <summary>
    /// Starts Ask and continues past the prompt so the options are on screen.
    /// </summary>
    static DialogueScene ToOptions(DialogueScene s)
    {
        s.Begin(0.5f, "Ask");
        s.Next();
        return s;
    }

    [Fact]
    public void Options_ShownWrapped_UnderPreviousLine_PickedBranchContinues()
    {
        var s = ToOptions(new DialogueScene());
        var all = s.List.GetComponentsInChildren<OptionView>(true);
        // Only the available options are active; the conditioned Blue option stays hidden.
        Assert.Equal(new[] { "Red", "Green" }, all.Where(v => v.gameObject.activeSelf).Select(v => v.Option.Line.Text.Text));
        // The prompt moves to the previous-line label with markup stripped, the main label is
        // hidden and the options are shown.
        Assert.Equal((false, true, "Bob: Pick one"), (s.Label.gameObject.activeSelf, s.Options.activeSelf, s.Prev.text));
        Assert.Same(all[0], Selectable.currentSelected);
        // Navigation skips the hidden middle option and wraps: up and down from the first option
        // both lead to the third, and back.
        Assert.True(all[0].navigation.selectOnUp == all[2] && all[2].navigation.selectOnDown == all[0]);
        Assert.True(all[0].navigation.selectOnDown == all[2] && all[2].navigation.selectOnUp == all[0]);
        // Picking Green fades the list to alpha 0 and continues into that option's branch.
        all[2].OnOptionSelected(all[2].Option);
        Engine.Run(0.5f);
        Assert.Equal((0f, "Bob: Chose green"), (s.List.alpha, s.Label.text));
        s.Finish();
        // Neither ForceSelectOptions call here ends the choice: the label stays hidden and the
        // options remain shown. AutoSelectOption then picks the first available option, Red.
        ToOptions(s).M.ForceSelectOptions(3);
        Engine.Run(0.1f);
        Assert.False(s.Label.gameObject.activeSelf);
        s.M.ForceSelectOptions(1);
        Engine.Run(0.5f);
        Assert.True(s.Box.ShowingOptions);
        s.Box.AutoSelectOption();
        Engine.Run(0.5f);
        Assert.Equal((0f, false, "Bob: Chose red"), (s.List.alpha, s.Box.ShowingOptions, s.Label.text));
    }

    [Theory]
    [InlineData(false, 3f)]
    [InlineData(true, 1f)]
    public void AutoAdvance_AfterHoldTime(bool typewriter, float hold)
    {
        // The hold is 3 seconds without the typewriter and 1 second with it. The line must be
        // unchanged at hold − 0.2 and advanced by hold + 0.2.
        var s = new DialogueScene(setup: x => Set(x.Box, ("useAutoAdvance", true), ("useTypewriter", typewriter)));
        s.Begin(0.6f);
        // Without the typewriter, the test calls OnLineShowed itself.
        if (!typewriter) s.Box.OnLineShowed();
        Engine.Run(hold - 0.2f);
        Assert.Equal("Bob: Hi", s.Label.text);
        Engine.Run(0.4f);
        Assert.Equal("Bob: Again", s.Label.text);
    }

    [Fact]
    public void AutoAdvance_ToggleProgressContinues()
    {
        AutoAdvanceToggle t = null;
        Image fill = null;
        var s = new DialogueScene(setup: x =>
        {
            t = Add<AutoAdvanceToggle>("Auto");
            fill = t.gameObject.AddComponent<Image>();
            Set(t, ("progressImage", fill), ("saveState", false));
            (t.onProgressCompleted = new()).AddListener(x.Box.Continue);
            x.Typewriter();
            Set(x.Box, ("useAutoAdvance", true), ("autoAdvanceToggle", t));
        });
        t.GetComponent<Toggle>().isOn = true;
        s.Begin(1f);
        // One second in, the progress image is partly filled and the first line is still shown.
        Assert.InRange(fill.fillAmount, 0.3f, 0.8f);
        Assert.Equal("Bob: Hi", s.Label.text);
        Engine.Run(0.6f);
        Assert.Equal("Bob: Again", s.Label.text);
    }
}

public class DialogueViewsAndCommandsTests
{
    public DialogueViewsAndCommandsTests() => Engine.Reset();

    [Fact]
    public void CharacterView_NamePortraitVoice_CharacterLookups()
    {
        TMP_Text name = null;
        Image face = null;
        // Adds node N, whose only line has no speaker, to check that the portrait is cleared.
        var s = new DialogueScene(Script + "\ntitle: N\n---\nRain.\n===", x =>
        {
            Sound();
            var cv = Add<CharacterView>("Chars");
            name = Add<TextMeshProUGUI>("Name", cv);
            face = Add<Image>("Face", cv);
            Set(cv, ("nameMode", CharacterView.NameMode.InLabel), ("nameLabel", name), ("portraitMode", CharacterView.PortraitMode.Image),
                ("portraitImage", face), ("voiceMode", CharacterView.VoiceMode.DynamicPitch), ("voiceIgnoreChars", new List<char> { 'i' }));
            x.Tw.onCharacterVisible.AddListener(cv.PlayVoice);
            x.Typewriter();
            x.Views.Add(cv);
        });
        var c = s.C;
        var bob = c.characters["bob"];
        s.Begin(1f);
        Assert.Equal(("Bob", "Hi", "bob", "b1"), (name.text, s.Label.text, bob.alias, c.GetVoiceClip("bob")));
        Assert.Same(bob.portrait.sprite, face.sprite);
        // DynamicPitch mode turns on random pitch in the voice player.
        Assert.True(SoundManager._Instance.voicePlayer.applyRandomPitch);
        Assert.Single(AudioSource.Played, p => p.Clip.name == "blip");
        // Unknown and empty names fail the lookup. The out value is the default character, which
        // GetCharacter also returns for unknown names.
        Assert.False(c.TryGetCharacter("zed", out var d) || c.TryGetCharacter("", out _));
        Assert.True(d == c.defaultCharacter && d == c.GetCharacter("zed"));
        // Both a character with no voice clips and an unknown name give a null clip.
        Assert.Null(c.GetVoiceClip("ann") ?? c.GetVoiceClip("zed"));
        var tex = new Texture2D(1, 1);
        c.SetCharacterRawPortrait("bob", tex);
        Assert.Same(tex, bob.portrait.texture);
        s.Finish();
        s.Begin(1f, "N");
        // A line without a speaker shows as plain text and sets the portrait image's sprite to
        // null.
        Assert.Equal(("Rain.", null), (s.Label.text, face.sprite));
    }

    [Fact]
    public void LogView_JoinsSpeakerLines_ReusesMessages()
    {
        LogView log = null;
        ScrollRect scroll = null;
        var s = new DialogueScene(setup: x =>
        {
            log = Add<LogView>("Log");
            scroll = log.gameObject.AddComponent<ScrollRect>();
            var box = Add<Transform>("Messages", log);
            var prefab = Engine.Prefab("Message").AddComponent<LogMessage>();
            prefab.colorMode = LogMessage.ColorMode.Sender;
            Set(prefab, ("senderLabel", Add<TextMeshProUGUI>("Sender", prefab)), ("messageLabel", Add<TextMeshProUGUI>("Text", prefab)));
            Set(log, ("messageContainer", box), ("scrollRect", scroll), ("messagePrefab", prefab));
            x.Views.Add(log);
        });
        s.M.StartDialogue("Start");
        s.Finish();
        var msgs = log.GetComponentsInChildren<LogMessage>(true);
        var sender = msgs[0].GetComponentsInChildren<TMP_Text>()[0];
        // Consecutive lines from one speaker join with a newline in one message; a new speaker
        // starts another. The sender label is tinted with the character's colour.
        Assert.Equal(("Hi\nAgain", "Yo", "Bob", Color.red), (msgs[0].GetText(), msgs[1].GetText(), sender.text, sender.color));
        s.M.StartDialogue("Other");
        s.Finish();
        msgs = log.GetComponentsInChildren<LogMessage>(true);
        // The second run reuses the two message objects: the first holds the new text and the
        // unused second is deactivated.
        Assert.Equal((2, "Other", false), (msgs.Length, msgs[0].GetText(), msgs[1].gameObject.activeSelf));
        log.ScrollToBottom();
        // ScrollRect's vertical normalized position is 0 at the bottom.
        Assert.Equal(0f, scroll.verticalNormalizedPosition);
    }

    [Fact]
    public void AnimatorView_ActionOrSpeak_StoppedAndFaded()
    {
        AnimatorView av = null;
        var s = new DialogueScene(setup: x =>
        {
            av = Add<AnimatorView>("Anim");
            av.characters["bob"] = new AnimatorData { animator = Add<Animator>("Bob") };
            av.characters["ann"] = new AnimatorData { animator = Add<Animator>("Ann") };
            av.boolActions.Add("wave");
            x.Views.Add(av);
        });
        Animator bob = av.characters["bob"].animator, ann = av.characters["ann"].animator, other = Add<Animator>("Bob2");
        s.Begin();
        // The wave tag sets the "wave" bool instead of "speak", and layer 1 goes to full weight.
        Assert.Equal((true, false, 1f), (bob.GetBool("wave"), bob.GetBool("speak"), bob.GetLayerWeight(1)));
        s.Next();
        // The next plain line clears wave and sets speak.
        Assert.Equal((false, true), (bob.GetBool("wave"), bob.GetBool("speak")));
        s.Next(0.5f);
        // When the other speaker takes over, the first stops speaking, its layer weight fades to
        // 0, and the new speaker speaks.
        Assert.Equal((false, 0f, true), (bob.GetBool("speak"), bob.GetLayerWeight(1), ann.GetBool("speak")));
        s.Finish();
        Assert.False(ann.GetBool("speak"));
        // wave now fires as a trigger on the swapped-in animator. With the typewriter on, layer 1
        // is at full weight while typing and back to 0 half a second later.
        av.boolActions.Clear();
        av.triggerActions.Add("wave");
        av.SetCharacterAnimator("bob", other);
        s.Typewriter();
        s.Begin(0.3f);
        Assert.True(other.IsTriggerSet("wave") && other.GetLayerWeight(1) == 1f);
        Engine.Run(0.5f);
        Assert.Equal(0f, other.GetLayerWeight(1));
    }

    [Fact]
    public void ManagerCommands_InputWaitFadesTextBox_FadeOutIn()
    {
        TweenPanel fade = null;
        // The script waits 0.5 seconds for input and fades out before a line. It then hides the
        // text box, waits again and fades back in for the final line.
        var s = new DialogueScene("title: C\n---\n<<inputWait 0.5>>\n<<FadeOut true>>\nbob: Hi\n<<showTextBox false>>\n<<inputWait 0.2>>\n<<FadeIn>>\nbob: Back\n===", x =>
        {
            fade = Add<TweenPanel>("Fade");
            fade.gameObject.AddComponent<Canvas>();
            fade.events = new();
            fade.fadeTime = 0.5f;
            Engine.Set(x.M, "fadePanel", fade);
        });
        s.Begin(0.8f, "C");
        // 0.8 seconds in, the inputs are active, the fade canvas has sorting order 3 and no line
        // text is shown yet.
        Assert.Equal((true, 3, ""), (s.Inputs.activeSelf, fade.GetComponent<Canvas>().sortingOrder, s.Label.text));
        Engine.Run(0.8f);
        Assert.Equal((1f, "Bob: Hi"), (fade.canvasGroup.alpha, s.Label.text));
        s.Next();
        // Hiding the text box drops the panel to alpha 0, and the following input wait hides the
        // inputs.
        Assert.Equal((0f, false), (s.Panel.canvasGroup.alpha, s.Inputs.activeSelf));
        Engine.Run(0.8f);
        // After the fade-in, the panel is visible again with the final line.
        Assert.Equal((0f, 1f, "Bob: Back"), (fade.canvasGroup.alpha, s.Panel.canvasGroup.alpha, s.Label.text));
        float t0 = Time.time, outAt = 0, inAt = 0;
        // With fadeTime 0.5 and a 1-second hold, the out callback fires at about 0.5 seconds and
        // the in callback at about 0.5 + 1 + 0.5 = 2 seconds.
        s.M.FadeOutIn(1f, () => outAt = Time.time - t0, () => inAt = Time.time - t0);
        Engine.Run(2.5f);
        Assert.InRange(outAt, 0.49f, 0.6f);
        Assert.InRange(inAt, 1.99f, 2.15f);
    }

    [Fact]
    public void AudioAndSceneCommands_GetCurrentMusic()
    {
        var s = new DialogueScene("title: C\n---\nbob: {GetCurrentMusic()}\n<<PlayMusic theme>>\n<<PlaySFX hit>>\n<<PlaySFX_Pitch hit 1.5>>\n<<PauseMusic>>\n"
            + "bob: {GetCurrentMusic()}\n<<ResumeMusic>>\nbob: on\n<<StopMusic>>\nbob: {GetCurrentMusic()}\n<<GoToScene Menu 0.5>>\n===", x =>
        {
            Sound();
            // Registers Menu with an empty factory so GoToScene has a scene to load.
            Engine.RegisterScene("Assets/Scenes/Menu.unity", () => { });
            var tm = Add<TransitionManager>("Transitions");
            Add<Transform>("Debug", tm);
            // A transition in mode None for scene changes.
            tm.defaultTransition = new() { id = "default", mode = TransitionManager.Mode.None };
            tm.unityEvents = new();
        });
        var music = SoundManager._Instance.musicPlayer.mainSource;
        s.Begin(0.5f, "C");
        // GetCurrentMusic reads "none" when nothing is playing.
        Assert.Equal("Bob: none", s.Label.text);
        s.Next();
        // After PlayMusic and PauseMusic the current music is theme but not playing. The effect
        // was played at pitch 1 and then 1.5.
        Assert.Equal(("Bob: theme", false), (s.Label.text, music.isPlaying));
        Assert.Equal(new[] { 1f, 1.5f }, AudioSource.Played.Where(p => p.Clip.name == "hit").Select(p => p.Pitch));
        s.Next();
        Assert.True(music.isPlaying);
        s.Next();
        Assert.Equal("Bob: none", s.Label.text);
        // GoToScene with 0.5 has not started loading at 0.3 seconds; the Menu scene is current 0.3
        // seconds later.
        s.Next(0.3f);
        Assert.False(TransitionManager._instance.loadingScene);
        Engine.Run(0.3f);
        Assert.Equal("Menu", TransitionManager._instance.CurrentSceneName);
    }
}
