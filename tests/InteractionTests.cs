/*
 * Tests the interaction, camera, cursor, trigger, video and save utilities against the Engine
 * harness. Each test gets a fresh Engine and its own temp directory, used as both
 * persistentDataPath and streamingAssetsPath and deleted in Dispose. Helpers build box colliders,
 * emitters and receivers whose UnityEvents append short "name.event" strings to one shared log, so
 * most tests assert the exact order of events. Raycasts from an InteractionEmitter select and
 * deselect InteractionReceivers, and starting an interaction goes through the InteractionManager
 * singleton, which later completes or cancels it. Other tests cover VCamGroup priorities,
 * CursorPointer hover and click events, TriggerAction limits, PlayURLVideo loading and retry, and
 * SaveState round trips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AYellowpaper.SerializedCollections;
using Cinemachine;
using PellaNix.Cameras;
using PellaNix.Interaction;
using PellaNix.Save;
using PellaNix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

public class InteractionTests : IDisposable
{
    /// <summary>
    /// Shared event log that every helper listener appends to. Tests compare it as a whole
    /// sequence, so event order matters.
    /// </summary>
    readonly List<string> log = new List<string>();
    /// <summary>
    /// Unique per test through a Guid, so tests never see each other's saved files or videos.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "interaction-" + Guid.NewGuid());

    public InteractionTests()
    {
        Engine.Reset();
        Directory.CreateDirectory(dir);
        Application.persistentDataPath = dir;
        Application.streamingAssetsPath = dir;
    }

    /// <summary>
    /// The recursive delete removes every save and video file written during the test.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Logs only the given name; event arguments are not recorded.
    /// </summary>
    void On(UnityEvent e, string name) => e.AddListener(() => log.Add(name));

    /// <summary>
    /// Builds a cube collider of edge size centred at pos. Its layer and tag decide which raycast
    /// masks and tag filters can see it.
    /// </summary>
    static GameObject Box(string name, Vector3 pos, float size = 1f, int layer = 0, string tag = "Untagged")
    {
        var go = new GameObject(name) { layer = layer, tag = tag };
        go.transform.position = pos;
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        return go;
    }

    /// <summary>
    /// Starts at x = 10, away from the origin where the zones and triggers sit. Gravity is off, and
    /// the tag doubles as the object's name.
    /// </summary>
    static GameObject Mover(string tag)
    {
        var go = Box(tag, new Vector3(10, 0, 0), 0.5f, 0, tag);
        go.AddComponent<Rigidbody>().useGravity = false;
        return go;
    }

    /// <summary>
    /// raycastLayer 1 is a mask for layer 0, where Box puts receivers by default. obstacleLayer 1
    /// &lt;&lt; 8 matches the wall the raycast test places on layer 8. Rays reach 10 units.
    /// </summary>
    T Emitter<T>() where T : InteractionEmitter
    {
        var e = new GameObject("emitter").AddComponent<T>();
        e.raycastLayer = 1;
        e.obstacleLayer = 1 << 8;
        e.raycastMaxLength = 10;
        On(e.events.onInteract, "emit.interact");
        On(e.prepareEvents.onPrepare, "emit.prepare");
        return e;
    }

    /// <summary>
    /// Half-unit receiver box whose select, deselect, interact, post, prepare and cancel events are
    /// each logged under the receiver's name.
    /// </summary>
    InteractionReceiver Receiver(string name, Vector3 pos)
    {
        var r = Box(name, pos, 0.5f).AddComponent<InteractionReceiver>();
        On(r.events.onSelect, name + ".select");
        On(r.events.onDeselect, name + ".deselect");
        On(r.events.onInteract, name + ".interact");
        On(r.events.postInteract, name + ".post");
        On(r.prepareEvents.onPrepare, name + ".prepare");
        On(r.prepareEvents.onCancel, name + ".cancel");
        return r;
    }

    [Fact]
    public void EmitterRaycast_SelectsFirstReceiverOnItsGrid_ObstacleDeselects()
    {
        var e = Emitter<InteractionEmitter>();
        e.raycastCount = new Vector2(3, 1);
        e.raycastArea = new Vector2(2, 0);
        // Receiver b at x = 1 can only be reached by an off-centre ray of the 3 by 1 grid spread
        // over 2 units.
        var b = Receiver("b", new Vector3(1, 0, 5));
        e.Raycast(Vector3.zero, Vector3.forward);
        Assert.Same(b, e.currentTarget);
        var a = Receiver("a", new Vector3(0, 0, 5));
        // Once a appears at x = 0, the emitter switches to a and deselects b first.
        e.Raycast(Vector3.zero, Vector3.forward);
        Assert.Same(a, e.currentTarget);
        // A wall on layer 8, scaled 5 wide, stands between the origin and both receivers. The
        // obstacle mask blocks the rays, so the target drops to null with a deselect.
        Box("wall", new Vector3(0, 0, 2), 1, 8).transform.localScale = new Vector3(5, 1, 0.2f);
        e.Raycast(Vector3.zero, Vector3.forward);
        Assert.Null(e.currentTarget);
        Assert.Equal(new[] { "b.select", "b.deselect", "a.select", "a.deselect" }, log);
        // After rolling the emitter 90 degrees around z, the test expects c at y = 1, above the
        // wall, to be hit with the same origin and direction. This shows the grid follows the
        // emitter's rotation.
        e.transform.rotation = Quaternion.Euler(0, 0, 90);
        var c = Receiver("c", new Vector3(0, 1, 5));
        e.Raycast(Vector3.zero, Vector3.forward);
        Assert.Same(c, e.currentTarget);
    }

    [Fact]
    public void InputPress_InstantReceiverInteracts_ManagerCompletes()
    {
        var e = Emitter<InteractionEmitter>();
        e.listenedInputs.Add("Submit");
        var r = Receiver("r", new Vector3(0, 0, 5));
        // A Submit-keyed event with its own onInteract and postInteract, which run after the
        // receiver's generic events.
        var keyed = new InteractionReceiver.InteractEvent { events = new() { onInteract = new(), postInteract = new() } };
        On(keyed.events.onInteract, "submit.interact");
        On(keyed.events.postInteract, "submit.post");
        r.interactions.Add("Submit", keyed);
        e.Raycast(Vector3.zero, Vector3.forward);
        Input.Press("Submit");
        Engine.Step();
        // Pressing Submit with r selected logs the emitter's interact, then r's generic interact,
        // then the Submit-keyed one.
        Assert.Equal(new[] { "r.select", "emit.interact", "r.interact", "submit.interact" }, log);
        var m = InteractionManager._Instance;
        m.CompleteInteraction();
        // Post events wait for CompleteInteraction and follow the four entries already logged.
        Assert.Equal(new[] { "r.post", "submit.post" }, log.GetRange(4, 2));
        m.CompleteInteraction();
        // A second completion leaves no current interaction.
        Assert.Null(m.currentInteraction);
        Engine.RegisterScene("Assets/Scenes/Next.unity", () => { });
        SceneManager.LoadScene("Next");
        Engine.Step();
        // After loading another scene, the same InteractionManager object must still be the
        // singleton.
        Assert.True(m != null && m == InteractionManager._Instance);
    }

    [Fact]
    public void PreparedParticipants_StartWhenBothReady_CancelBeforeClears()
    {
        var e = Emitter<InteractionEmitter>();
        var r = Receiver("r", new Vector3(0, 0, 5));
        // With both sides Prepared, StartInteraction only prepares, and the interaction begins
        // once both participants are Ready.
        e.interactMode = r.interactMode = InteractionParticipant.InteractMode.Prepared;
        e.SelectTarget(r);
        e.StartInteraction();
        e.Ready();
        // The first attempt is cancelled with only the emitter ready. That fires r.cancel and
        // clears currentInteraction.
        InteractionManager._Instance.currentInteraction.Cancel();
        Assert.Null(InteractionManager._Instance.currentInteraction);
        e.StartInteraction();
        e.Ready();
        Assert.DoesNotContain("r.interact", log);
        // The second attempt starts only when r is ready too; r.interact is absent from the log
        // until then.
        r.Ready();
        Assert.True(InteractionManager._Instance.currentInteraction.started);
        // emit.interact is logged at each start, before the prepare events.
        Assert.Equal(new[] { "r.select", "emit.interact", "emit.prepare", "r.prepare", "r.cancel",
            "emit.interact", "emit.prepare", "r.prepare", "r.interact" }, log);
    }

    [Fact]
    public void NoTargetOrNonInteractableDoesNothing_NonSelectableNotSelected()
    {
        var e = Emitter<InteractionEmitter>();
        // With no target, StartInteraction must not create an InteractionManager.
        e.StartInteraction();
        Assert.True(InteractionManager._Instance == null);
        var r = Receiver("r", new Vector3(0, 0, 5));
        r.SetSelectable(false);
        r.SetInteractable(false);
        e.Raycast(Vector3.zero, Vector3.forward);
        // A receiver that is neither selectable nor interactable still becomes currentTarget, but
        // logs no select.
        Assert.Same(r, e.currentTarget);
        e.StartInteraction();
        InteractionManager._Instance.CompleteInteraction();
        // Starting and completing with it logs only the emitter's interact, not the receiver's
        // events.
        Assert.Equal(new[] { "emit.interact" }, log);
    }

    [Fact]
    public void PeriodicEmitter_EmitsEachDeltaAlongItsModeDirection()
    {
        PeriodicEmitter e = null;
        Engine.Build(() =>
        {
            e = Emitter<PeriodicEmitter>();
            e.fixedDirection = Vector3.right;
            On(e.events.onEmit, "emit");
            Receiver("right", new Vector3(5, 0, 0));
            Receiver("ahead", new Vector3(0, 0, 5));
        });
        Engine.Step();
        // The first step emits once along fixedDirection (right), selecting "right".
        Assert.Equal(new[] { "emit", "right.select" }, log);
        e.mode = PeriodicEmitter.Mode.TransformForward;
        // After switching to TransformForward, nothing is emitted within 0.45 s. By 0.55 s a
        // second emit points forward, deselecting right and selecting ahead, so the emit interval
        // lies in that window.
        Engine.Run(0.45f);
        Assert.Equal(2, log.Count);
        Engine.Run(0.1f);
        Assert.Equal(new[] { "emit", "right.select", "emit", "right.deselect", "ahead.select" }, log);
    }

    /// <summary>
    /// Parents a new camera of type T under the group and sets its non-public camera field to a
    /// CinemachineVirtualCamera. The first-child start test relies on this parenting.
    /// </summary>
    static VCam Cam<T>(VCamGroup g, string name) where T : VCam
    {
        var go = new GameObject(name);
        go.transform.SetParent(g.transform);
        VCam cam = go.AddComponent<T>();
        Engine.Set(cam, "camera", go.AddComponent<CinemachineVirtualCamera>());
        return cam;
    }

    [Fact]
    public void VCamGroup_StartsFirstChild_ShowCameraSwitches_TriggerCamShows()
    {
        VCamGroup g = null;
        VCam a = null, t = null;
        Engine.Build(() =>
        {
            g = new GameObject("group").AddComponent<VCamGroup>();
            a = Cam<VCam>(g, "a");
            t = Cam<TriggerCam>(g, "t");
            t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            Engine.Set(t, "detectTag", "Player");
        });
        Engine.Step();
        // After one step the first child a has priority 1 and t has 0, and each id is the instance
        // ID as a string.
        Assert.Equal((1, 0), (a.Priority, t.Priority));
        Assert.Equal(a.GetInstanceID().ToString(), a.id);
        // ShowCamera with an id gives that camera priority 1 and the other 0.
        g.ShowCamera(t.id);
        Assert.Equal((0, 1), (a.Priority, t.Priority));
        g.ShowCamera(a.id);
        var other = Mover("Untagged");
        var player = Mover("Player");
        // A step with both movers still at x = 10, so they exist before being moved into the
        // trigger at the origin.
        Engine.Step();
        other.transform.position = Vector3.zero;
        Engine.Step();
        // An untagged collider in the trigger leaves priorities alone.
        Assert.Equal((1, 0), (a.Priority, t.Priority));
        player.transform.position = Vector3.zero;
        Engine.Step();
        // A Player-tagged collider in the trigger makes t the shown camera.
        Assert.Equal((0, 1), (a.Priority, t.Priority));
    }

    [Fact]
    public void VCamGroup_NamedStartingCamera_UnknownKeyIgnored_ShowAllHideAll()
    {
        VCamGroup g = null;
        VCam a = null, b = null;
        Engine.Build(() =>
        {
            g = new GameObject("group").AddComponent<VCamGroup>();
            a = Cam<VCam>(g, "a");
            b = Cam<VCam>(g, "b");
            // A "hall" entry in the group's cameras dictionary, together with startingCamera
            // "hall", makes b start instead of the first child.
            Engine.Get<SerializedDictionary<string, VCam>>(g, "cameras").Add("hall", b);
            Engine.Set(g, "startingCamera", "hall");
        });
        Engine.Step();
        Assert.Equal((0, 1), (a.Priority, b.Priority));
        // An unknown key changes nothing.
        g.ShowCamera("nope");
        Assert.Equal((0, 1), (a.Priority, b.Priority));
        // ShowAll sets every camera's priority to 1 and HideAll sets it to 0.
        g.ShowAll();
        Assert.Equal((1, 1), (a.Priority, b.Priority));
        g.HideAll();
        Assert.Equal((0, 0), (a.Priority, b.Priority));
    }

    /// <summary>
    /// Set by Cursor and used to turn world points into mouse positions.
    /// </summary>
    Camera cam;

    /// <summary>
    /// raycastMask 1 covers layer 0 boxes, and auto decides whether the pointer raycasts on update
    /// or only on click. Listeners log target names and, for onPoint, the hit z.
    /// </summary>
    CursorPointer Cursor(bool auto)
    {
        CursorPointer c = null;
        Engine.Build(() =>
        {
            cam = new GameObject("camera").AddComponent<Camera>();
            c = new GameObject("cursor").AddComponent<CursorPointer>();
            c.raycastMask = 1;
            Engine.Set(c, "camera", cam);
            Engine.Set(c, "autoRaycastOnUpdate", auto);
            c.events.onPointerEnter.AddListener(t => log.Add("enter " + t.name));
            c.events.onPointerExit.AddListener(t => log.Add("exit " + t.name));
            c.events.onClick.AddListener(t => log.Add("click " + t.name));
            c.events.onPoint.AddListener(p => log.Add("point " + p.z));
        });
        // The tests expect this mouse position to hit box a straight ahead of the camera.
        Input.mousePosition = new Vector3(960, 540);
        return c;
    }

    [Fact]
    public void CursorPointer_EachDeltaEntersNewHitAndExitsOnMiss()
    {
        var c = Cursor(true);
        Box("a", new Vector3(0, 0, 10));
        Box("b", new Vector3(4, 0, 10));
        Engine.Step();
        // IsOverTarget is already true after the first step.
        Assert.True(c.IsOverTarget);
        Input.mousePosition = cam.WorldToScreenPoint(new Vector3(4, 0, 10));
        Engine.Run(0.45f);
        // Within 0.45 s only the first raycast's events are logged, even though the mouse has
        // moved to b. The hit z is 9.5 because that is the near face of the unit box at z = 10.
        Assert.Equal(new[] { "point 9.5", "enter a" }, log);
        Engine.Run(0.1f);
        Input.mousePosition = Vector3.zero;
        Engine.Run(0.55f);
        // The next raycast logs a point on b, exits a and enters b. With the mouse at zero, a
        // later one finds nothing and exits b.
        Assert.Equal(new[] { "point 9.5", "enter a", "point 9.5", "exit a", "enter b", "exit b" }, log);
        Assert.False(c.IsOverTarget);
    }

    /// <summary>
    /// Presses on one step, releases, then waits 0.55 s before the next click.
    /// </summary>
    void Click()
    {
        Input.PressMouse(0);
        Engine.Step();
        Input.ReleaseMouse(0);
        Engine.Run(0.55f);
    }

    [Fact]
    public void CursorPointer_ClickMode_UIDisabledMaskAndLengthStopIt()
    {
        EventSystem ui = null;
        Engine.Build(() => ui = new GameObject("events").AddComponent<EventSystem>());
        var c = Cursor(false);
        Box("a", new Vector3(0, 0, 10));
        // One second with no click logs nothing, so click mode does not raycast on its own.
        Engine.Run(1f);
        ui.pointerOverUI = true;
        // While the EventSystem reports the pointer over UI, a click logs nothing.
        Click();
        ui.pointerOverUI = false;
        // Disabled under the key "menu", a click logs nothing; enabling with the same key restores
        // clicks.
        c.SetDisabled("menu");
        Click();
        c.SetEnabled("menu");
        // A mask for layer 8 excludes box a, so this click also logs nothing.
        c.raycastMask = 1 << 8;
        Click();
        Assert.Empty(log);
        c.raycastMask = 1;
        Click();
        Assert.Equal(new[] { "point 9.5", "enter a", "click a" }, log);
        c.raycastLength = 5;
        // With raycastLength 5, the face at z = 9.5 is out of reach, so the next click only exits
        // a.
        Click();
        Assert.Equal("exit a", log[^1]);
    }

    [Fact]
    public void TriggerAction_FiresForTaggedCollidersUpToLimits()
    {
        TriggerAction t = null;
        Engine.Build(() =>
        {
            var go = Box("zone", Vector3.zero, 2);
            go.GetComponent<BoxCollider>().isTrigger = true;
            t = go.AddComponent<TriggerAction>();
            // Zone is a 2-unit trigger at the origin, filtering enters and exits by the Player
            // tag, with enterLimit 2.
            t.enterTag = t.exitTag = "Player";
            t.enterLimit = 2;
            On(t.onEnter, "enter");
            On(t.onExit, "exit");
        });
        var player = Mover("Player");
        var other = Mover("Enemy");
        for (int i = 0; i < 3; i++)
        {
            player.transform.position = other.transform.position = Vector3.zero;
            Engine.Step();
            player.transform.position = other.transform.position = new Vector3(10, 0, 0);
            Engine.Step();
        }
        // The Enemy never logs. Player enters twice; on the third pass only an exit is logged, so
        // enterLimit caps enters but not exits here.
        Assert.Equal(new[] { "enter", "exit", "enter", "exit", "exit" }, log);
    }

    /// <summary>
    /// Creates a UtilityManager alongside a PlayURLVideo, whose non-public videoName and
    /// playOnStart are set directly, and returns the VideoPlayer on the same object.
    /// </summary>
    VideoPlayer Video(string name, bool onStart = true)
    {
        VideoPlayer player = null;
        Engine.Build(() =>
        {
            new GameObject("utilities").AddComponent<UtilityManager>();
            var v = new GameObject("video").AddComponent<PlayURLVideo>();
            Engine.Set(v, "videoName", name);
            Engine.Set(v, "playOnStart", onStart);
            On(v.onVideoStarted, "started");
            On(v.onVideoError, "error");
            player = v.GetComponent<VideoPlayer>();
        });
        return player;
    }

    [Fact]
    public void PlayURLVideo_PreparesFileFromStreamingAssetsAndPlaysOnce()
    {
        // The file goes into dir, which is also streamingAssetsPath, so the player's url is that
        // combined path.
        File.WriteAllText(Path.Combine(dir, "intro.mp4"), "video");
        var player = Video("intro.mp4");
        Engine.Step();
        Assert.Equal(Path.Combine(dir, "intro.mp4"), player.url);
        // It is playing after one step and logs started exactly once over 2 s.
        Assert.True(player.isPlaying);
        Engine.Run(2f);
        Assert.Equal(new[] { "started" }, log);
        var idle = Video("intro.mp4", false);
        Engine.Run(2f);
        // With playOnStart false, the player stays idle until Prepare; one step after that, it
        // plays.
        Assert.False(idle.isPlaying);
        idle.Prepare();
        Engine.Step();
        Assert.True(idle.isPlaying);
    }

    [Fact]
    public void PlayURLVideo_UnreadableFileRaisesError_PlaysAfterDelay()
    {
        var player = Video("missing.mp4");
        Engine.Run(1.45f);
        // A missing file logs error within 1.45 s without playing.
        Assert.Equal(new[] { "error" }, log);
        Assert.False(player.isPlaying);
        Engine.Run(0.1f);
        // By 1.55 s it logs started and plays, so the retry delay lies between those times.
        Assert.Equal(new[] { "error", "started" }, log);
        Assert.True(player.isPlaying);
    }

    /// <summary>
    /// Minimal SaveState that exposes Save and Load. Setting the non-public key field means
    /// Progress objects with the same key share one saved entry.
    /// </summary>
    class Progress : SaveState
    {
        public int level;

        Progress() { }

        public Progress(string key, int level = 0)
        {
            Engine.Set(this, "key", key);
            this.level = level;
        }

        public void Store() => Save(this);
        public SaveState Get() => Load();
        public SaveState Get(SaveState fallback) => Load(fallback);
    }

    [Fact]
    public void SaveState_SavedUnderKey_ComesBackAsSameType()
    {
        new Progress("progress", 3).Store();
        // The reset between saving and loading shows the data outlives the Engine state, and it
        // comes back as a Progress with level 3.
        Engine.Reset();
        var back = Assert.IsType<Progress>(new Progress("progress").Get());
        Assert.Equal(3, back.level);
        // The loaded object can load again, so its key was restored with it.
        Assert.NotNull(back.Get());
    }

    [Fact]
    public void SaveState_AbsentGivesNullOrDefault_ClearDeletes()
    {
        var s = new Progress("a", 1);
        var fallback = new Progress("d", 9);
        // With nothing saved, Get returns null and Get(fallback) returns the very same fallback
        // object.
        Assert.Null(s.Get());
        Assert.Same(fallback, s.Get(fallback));
        s.Store();
        // A different key still reads null after a save.
        Assert.Null(new Progress("b").Get());
        // The saved level 1 is returned instead of the fallback.
        Assert.Equal(1, ((Progress)s.Get(fallback)).level);
        // Clear removes the saved entry, so Get returns null again.
        s.Clear();
        Assert.Null(s.Get());
    }
}
