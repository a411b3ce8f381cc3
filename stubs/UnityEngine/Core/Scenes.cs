// Stand-in for UnityEngine.SceneManagement: build scenes registered by the host as functions that build them.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string path { get; internal set; }
        public int buildIndex { get; internal set; }
        internal int handle;
        public string name => Path.GetFileNameWithoutExtension(path);
        /// <summary>
        /// Always true, unlike Unity, which gives false for an invalid or unloaded scene.
        /// </summary>
        public bool isLoaded => true;
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int index) => SceneManager.buildScenes[index].path;
    }

    public static class SceneManager
    {
        internal static readonly List<(string path, Action build)> buildScenes = new List<(string, Action)>();
        internal static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
        static int handles;
        static Scene active;

        static SceneManager() => Reset();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCountInBuildSettings => buildScenes.Count;
        public static Scene GetActiveScene() => active;
        internal static int ActiveHandle => active.handle;

        internal static void Reset()
        {
            buildScenes.Clear();
            loading.Clear();
            sceneLoaded = null;
            activeSceneChanged = null;
            active = new Scene { path = "Untitled", buildIndex = -1, handle = ++handles };
        }

        static int IndexOf(string name) => buildScenes.FindIndex(s => s.path == name || Path.GetFileNameWithoutExtension(s.path) == name);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(IndexOf(sceneName), mode);

        public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (index < 0 || index >= buildScenes.Count)
            {
                Debug.LogError("Scene is not in the build settings.");
                return;
            }
            var scene = new Scene { path = buildScenes[index].path, buildIndex = index, handle = ++handles };
            var previous = active;
            if (mode == LoadSceneMode.Single)
            {
                Engine.UnloadScenes();
                active = scene;
            }
            // The scene is built before this returns, unlike Unity, where the load finishes on the
            // next frame.
            Engine.Build(buildScenes[index].build, scene.handle);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(previous, scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        /// <summary>
        /// Progress climbs over frames and holds at 0.9 until allowSceneActivation is set, then the
        /// load completes as LoadScene's does.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = IndexOf(sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' is not in the build settings.");
                return null;
            }
            var op = new AsyncOperation { complete = () => LoadScene(index, mode) };
            loading.Add(op);
            return op;
        }

        internal static void Tick()
        {
            foreach (var op in loading.ToArray())
            {
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    loading.Remove(op);
                    op.complete();
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action complete;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        protected internal override bool KeepWaiting => !isDone;
    }
}
