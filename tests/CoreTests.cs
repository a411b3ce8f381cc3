/*
 * Unit tests for small utility components. Each test builds them on bare GameObjects after
 * Engine.Reset and drives them with Engine.Step and Engine.Run. They cover key-based enable
 * status, mirrored active state, forwarded lifecycle events, a main-thread job queue fed from
 * worker threads, and a utility manager that survives scene loads and runs delayed callbacks. They
 * also cover platform-based disabling, the version label, look-at rotation and a settings flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autotiles3D;
using PellaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class CoreTests
{
    public CoreTests() => Engine.Reset();

    [Fact]
    public void EnabledStatusIsOnWhileEveryKeyIsTrueAndReportsOnlyChanges()
    {
        var status = new GameObject("status").AddComponent<EnabledStatus>();
        var reports = new List<bool>();
        status.onStatusChanged += reports.Add;

        status.SetDisabled("a");
        status.SetEnabled("b");
        status.SetDisabled("a");
        Assert.False(status.statusEnabled);
        status.SetEnabled("a");

        Assert.True(status.statusEnabled);
        Assert.Equal(new[] { false, true }, reports);
    }

    [Fact]
    public void OnEnablePartnerMirrorsItsActiveState()
    {
        GameObject owner = null, partner = null;
        var seen = new List<bool>();
        Engine.Build(() =>
        {
            partner = new GameObject("partner");
            owner = new GameObject("owner");
            var p = owner.AddComponent<OnEnablePartner>();
            p.partners.Add(partner);
            p.onEnabled.AddListener(seen.Add);
        });

        // seen is [true, false, true]: the first true comes from the owner enabling during the
        // build, then one value per SetActive call.
        owner.SetActive(false);
        Assert.False(partner.activeSelf);
        owner.SetActive(true);

        Assert.True(partner.activeSelf);
        Assert.Equal(new[] { true, false, true }, seen);
    }

    [Fact]
    public void CallEventOnEnableForwardsTheLifecycle()
    {
        var calls = new List<string>();
        var go = new GameObject("events");
        go.SetActive(false);
        var c = go.AddComponent<CallEventOnEnable>();
        c.onEnable.AddListener(() => calls.Add("enable"));
        c.onDisable.AddListener(() => calls.Add("disable"));
        c.onDestroy.AddListener(() => calls.Add("destroy"));

        go.SetActive(true);
        // Destroy is deferred, so only "enable" has fired here. The next Step fires disable and
        // then destroy, and the object then compares equal to null.
        Object.Destroy(go);
        Assert.Equal(new[] { "enable" }, calls);
        Engine.Step();

        Assert.Equal(new[] { "enable", "disable", "destroy" }, calls);
        Assert.True(go == null);
    }

    [Fact]
    public void MoveTargetOnStartPlacesTheTargetAndSwitchesItselfOff()
    {
        GameObject target = null, mover = null;
        Engine.Build(() =>
        {
            target = new GameObject("target");
            mover = new GameObject("spot");
            mover.transform.position = new Vector3(3, 0, 4);
            mover.AddComponent<MoveTargetOnStart>().target = target.transform;
        });
        // Right after the build the target is inactive.
        Assert.False(target.activeSelf);

        // Within three steps the target is moved to the mover's position and activated, and the
        // mover deactivates itself.
        Engine.Run(3 * Engine.StepTime);
        Assert.Equal(new Vector3(3, 0, 4), target.transform.position);
        Assert.True(target.activeSelf);
        Assert.False(mover.activeSelf);

        // Re-enabling the mover at a new position moves the target there again.
        mover.transform.position = new Vector3(-1, 2, 0);
        mover.SetActive(true);
        Engine.Run(3 * Engine.StepTime);
        Assert.Equal(new Vector3(-1, 2, 0), target.transform.position);
    }

    [Fact]
    public void UnityMainThreadRunsQueuedJobsOnTheNextUpdate()
    {
        new GameObject("worker").AddComponent<UnityMainThread>();
        var ran = new List<int>();
        // Jobs queued from a worker thread do not run immediately. The next Step runs them in the
        // order they were queued.
        Task.Run(() =>
        {
            UnityMainThread.wkr.AddJob(() => ran.Add(1));
            UnityMainThread.wkr.AddJob(() => ran.Add(2));
        }).Wait();
        Assert.Empty(ran);

        Engine.Step();
        Assert.Equal(new[] { 1, 2 }, ran);
        int n = 0;
        // 200000 jobs are queued concurrently while the main thread keeps stepping. The final Step
        // drains anything added after the last loop step. The count must be exactly 200000, so no
        // job is lost or run twice.
        var worker = Task.Run(() => { for (int i = 0; i < 200000; i++) UnityMainThread.wkr.AddJob(() => n++); });
        while (!worker.IsCompleted) Engine.Step();
        Engine.Step();
        Assert.Equal(200000, n);
    }

    [Fact]
    public void UtilityManagerSurvivesLoadsAndRunsDelays()
    {
        // Loading "Menu" runs this factory, which creates a UtilityManager each time.
        Engine.RegisterScene("Assets/Scenes/Menu.unity", () => new GameObject("manager").AddComponent<UtilityManager>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        var first = Utilities.mono;
        // A second load keeps the first manager alive and still registered as Utilities.mono.
        // Assert.True(first) uses Unity's bool conversion, which is false for destroyed objects.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        Engine.Step();

        Assert.True(first);
        Assert.Same(first, Utilities.mono);
        var fired = 0f;
        // The delay fires after 0.5 seconds, not at 0.4. It must land within [0.5 + 1/60, 0.5 +
        // 1/60 + 1/30] of Time.time, roughly 0.517 to 0.55, allowing for frame granularity.
        Utilities.Delay(0.5f, () => fired = Time.time);
        Engine.Run(0.4f);
        Assert.Equal(0f, fired);
        Engine.Run(0.2f);
        Assert.InRange(fired - 0.5f - 1 / 60f, 0f, 1 / 30f);
    }

    [Fact]
    public void DisableOnAppTargetDisablesOnlyListedPlatforms()
    {
        // The current platform is WebGL, so only the component listing WebGLPlayer disables its
        // object.
        Application.platform = RuntimePlatform.WebGLPlayer;
        var listed = new GameObject("listed").AddComponent<DisableOnAppTarget>();
        listed.targetPlatform = new List<RuntimePlatform> { RuntimePlatform.WebGLPlayer };
        var other = new GameObject("other").AddComponent<DisableOnAppTarget>();
        other.targetPlatform = new List<RuntimePlatform> { RuntimePlatform.Android };

        // One step lets both components run their startup checks.
        Engine.Step();
        Assert.False(listed.gameObject.activeSelf);
        Assert.True(other.gameObject.activeSelf);
    }

    [Fact]
    public void ShowVersionStringShowsTheApplicationVersion()
    {
        Application.version = "2.3.1";
        var label = new GameObject("version").AddComponent<ShowVersionString>();
        Engine.Step();
        // The label's TMP_Text shows Application.version verbatim.
        Assert.Equal("2.3.1", label.GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void LookAtTransformCopiesFacingOrOnlyYaw()
    {
        var target = new GameObject("target").transform;
        // The target has pitch 30 and yaw 90. The full component copies its forward exactly. The
        // flat one keeps its default flattenYAxis, which the assertion shows keeps only the yaw,
        // (0, 90, 0).
        target.rotation = Quaternion.Euler(30, 90, 0);
        var full = new GameObject("full").AddComponent<LookAtTransform>();
        full.target = target;
        full.flattenYAxis = false;
        var flat = new GameObject("flat").AddComponent<LookAtTransform>();
        flat.target = target;

        Engine.Step();
        Assert.Equal(target.forward, full.transform.forward);
        Assert.Equal(new Vector3(0, 90, 0), flat.transform.eulerAngles);
    }

    [Fact]
    public void Autotiles3DSettingsSetsUndoApi()
    {
        var settings = ScriptableObject.CreateInstance<Autotiles3D_Settings>();
        settings.SetUndoAPI(true);
        Assert.True(settings.UseUndoAPI);
    }
}
