// Stand-in for UnityEngine's runtime services: Time, Debug, Random, Application, Screen, PlayerPrefs,
// the legacy Input device, Camera and Animator (which keeps its parameters; no clip plays).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) => min + (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24)) * (max - min);
        /// <summary>The maximum is excluded.</summary>
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer
    }

    public static class Application
    {
        static string persistent, streaming;

        public static string version { get; set; } = "1.0";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>Set by Quit, for the host to read.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>UNITY_PERSISTENT_DATA_PATH, when set, points it elsewhere.</summary>
        public static string persistentDataPath
        {
            get => persistent ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BalloonBattle");
            set => persistent = value;
        }

        /// <summary>UNITY_STREAMING_ASSETS_PATH, when set, points it elsewhere.</summary>
        public static string streamingAssetsPath
        {
            get => streaming ?? Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH")
                ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            set => streaming = value;
        }

        /// <summary>
        /// Only sets the flag; unlike Unity, the process keeps running until the host reads
        /// QuitRequested.
        /// </summary>
        public static void Quit() => QuitRequested = true;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Kept in a file under Application.persistentDataPath, so values come back at the next start.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Data
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    data = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var p = line.Split('\t');
                            var v = Uri.UnescapeDataString(p[2]);
                            data[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                                : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : v;
                        }
                    }
                }
                return data;
            }
        }

        static T Get<T>(string key, T defaultValue) => Data.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        static void Put(string key, object value)
        {
            Data[key] = value;
            // Every set or delete rewrites the whole file at once. Unity keeps changes in memory
            // and writes them on Save or when the application quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetFloat(string key, float value) => Put(key, value);
        public static void SetString(string key, string value) => Put(key, value);

        public static void DeleteKey(string key)
        {
            Data.Remove(key);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Data.Select(kv => string.Join("\t",
                kv.Value is int ? "i" : kv.Value is float ? "f" : "s", Uri.EscapeDataString(kv.Key),
                Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)))));
        }

        internal static void Reset() => loadedFrom = null;
    }

    /// <summary>
    /// These members take the default sequential values from zero. Unity gives them fixed codes,
    /// such as Space as 32 and A as 97, so casts to and from int differ.
    /// </summary>
    public enum KeyCode
    {
        None, Space, Return, Escape, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1, Mouse2
    }

    /// <summary>The legacy input device: the host says what is held each frame.</summary>
    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly HashSet<string> pressed = new HashSet<string>();
        static HashSet<string> previous = new HashSet<string>();
        static HashSet<string> down = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>A new press: down on the next frame, even if it was held already.</summary>
        public static void Press(string button) => pressed.Add(button);
        public static void Release(string button) => held.Remove(button);
        public static void PressKey(KeyCode key) => Press("key:" + key);
        public static void ReleaseKey(KeyCode key) => held.Remove("key:" + key);
        public static void PressMouse(int button) => Press("mouse:" + button);
        public static void ReleaseMouse(int button) => held.Remove("mouse:" + button);
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        public static void ReleaseAll()
        {
            held.Clear();
            pressed.Clear();
            axes.Clear();
        }

        /// <summary>
        /// A button name that was never pressed gives false here. Unity throws an ArgumentException
        /// for a button or axis that is not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string button) => button != null && held.Contains(button);
        public static bool GetButtonDown(string button) => button != null && down.Contains(button);
        /// <summary>
        /// An unknown axis reads 0 here, where Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axis) => axes.TryGetValue(axis, out var v) ? v : 0;
        public static bool GetKeyDown(KeyCode key) => down.Contains("key:" + key);
        public static bool GetMouseButtonDown(int button) => down.Contains("mouse:" + button);
        public static bool anyKey => held.Count > 0;

        internal static void BeginFrame()
        {
            held.UnionWith(pressed);
            down = new HashSet<string>(held.Except(previous).Union(pressed));
            pressed.Clear();
        }
        internal static void EndFrame() => previous = new HashSet<string>(held);

        internal static void Reset()
        {
            ReleaseAll();
            previous.Clear();
            down.Clear();
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>A perspective camera over Screen's size.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float Focal => 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float Aspect => Screen.width / (float)Screen.height;

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float x = p.x / p.z * Focal / Aspect, y = p.y / p.z * Focal;
            return new Vector3((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height, p.z);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            float x = screen.x / Screen.width * 2 - 1, y = screen.y / Screen.height * 2 - 1;
            var dir = new Vector3(x * Aspect / Focal, y / Focal, 1);
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    /// <summary>Keeps its parameters and layer weights; no clip plays.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<string, int> triggerCounts = new Dictionary<string, int>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        /// <summary>
        /// A missing parameter, or one of another type, gives the type's default silently. Unity
        /// logs a warning that the parameter does not exist.
        /// </summary>
        T Get<T>(string name) => parameters.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetInteger(string name, int value) => parameters[name] = value;

        public void SetTrigger(string name)
        {
            // The trigger stays true from then on, as nothing consumes it. In Unity, a transition
            // that uses the trigger resets it.
            parameters[name] = true;
            triggerCounts[name] = TriggerCount(name) + 1;
        }

        public bool IsTriggerSet(string name) => Get<bool>(name);
        public int TriggerCount(string name) => triggerCounts.TryGetValue(name, out var n) ? n : 0;

        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out var w) ? w : layer == 0 ? 1 : 0;
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
    }

    public class YieldInstruction
    {
        protected internal virtual bool KeepWaiting => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
