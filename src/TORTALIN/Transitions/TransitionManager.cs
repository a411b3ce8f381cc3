/*
 * Drives scene changes behind a visual transition, kept as one persistent instance. GoToScene
 * picks a TransitionData by id and closes it; Fade and None then call CompleteSceneLoad, and
 * Update lets the async load, started with activation paused, activate once it reaches 0.9
 * progress. On sceneLoaded, one-shot handlers run, then the manager waits until every registered
 * load condition is true before opening the transition. Open in Fade and None calls
 * CompleteSceneChange, which clears the loading flag and raises the end events. Start must run
 * first to build the scene-name list and the transition lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.SceneManagement;
using TMPro;

namespace TORTALIN.Transitions
{
    public class TransitionManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. TransitionData reaches the manager only through this field.
        /// </summary>
        public static TransitionManager _instance;

        [Header("Transitions")]
        public CanvasGroup fadeCanvasGroup;
        /// <summary>
        /// Added to the lookup under its own id. When a requested id is missing, GoToScene falls
        /// back to this entry with a warning.
        /// </summary>
        public TransitionData defaultTransition;

        TransitionData currentTransition;
        public List<TransitionData> transitions = new List<TransitionData>();
        Dictionary<string, TransitionData> transitionsDict = new Dictionary<string, TransitionData>();

        /// <summary>
        /// True from GoToScene until CompleteSceneChange, and blocks new GoToScene calls meanwhile.
        /// </summary>
        [HideInInspector]
        public bool loadingScene;
        /// <summary>
        /// Set by CompleteSceneLoad and consumed once by Update when the load reaches 0.9.
        /// </summary>
        bool allowSceneChange;

        /// <summary>
        /// True only between sceneLoaded and the conditions being met, so SetSceneLoadCondition
        /// knows when to recheck.
        /// </summary>
        bool awaitingSceneConditions = false;

        AsyncOperation asyncLoad;

        public Events unityEvents;
        /// <summary>
        /// One-shot events: every handler is removed right after each firing.
        /// </summary>
        public event System.Action onSceneLoadedTemp;
        public event System.Action onSceneChangedTemp;

        [Header("Debug")]
        public bool debug;

        Transform debugContainer;
        List<string> sceneList = new List<string>();
        public TransitionDebugButton debugButtonPrefab;

        /// <summary>
        /// Keys start false and are cleared when each load starts. They only hold the scene back if
        /// added after that point and before sceneLoaded fires.
        /// </summary>
        Dictionary<string, bool> sceneLoadConditions = new Dictionary<string, bool>();

        #region Accessors

        public string CurrentSceneName { get
            {
                return SceneManager.GetActiveScene().name;
            } }

        #endregion

        private void Awake()
        {
            // A second manager destroys its own GameObject, so the first stays as _instance.
            if (_instance)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }

            // Start dereferences this child named Debug, so it must exist.
            debugContainer = transform.Find("Debug");

            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            debugContainer.gameObject.SetActive(debug);

            PopulateSceneList();

            PopulateTransitionDict();
        }

        void PopulateTransitionDict()
        {
            // The default is added first, so a list entry with the same id is rejected by TryAdd
            // and logged.
            transitionsDict.Add(defaultTransition.id, defaultTransition);

            foreach (var item in transitions)
            {
                if (!transitionsDict.TryAdd(item.id, item))
                {
                    Debug.Log("Error: Transition data not added.");
                }
            }
        }

        void PopulateSceneList()
        {
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                // Example: "Assets/Scenes/Menu.unity" splits to "Menu.unity" and then to "Menu".
                // Same-named scenes in different folders are listed once.
                string[] scenePath = SceneUtility.GetScenePathByBuildIndex(i).Split('/');

                string[] sceneName = scenePath[scenePath.Length - 1].Split('.');

                if (!sceneList.Contains(sceneName[0]))
                {
                    sceneList.Add(sceneName[0]);

                    if (debug && debugContainer)
                    {
                        TransitionDebugButton debugButton = Instantiate(debugButtonPrefab, 
                            debugContainer.position, debugContainer.rotation, debugContainer);
                        // The lambda captures this iteration's sceneName array, so each button
                        // loads its own scene.
                        debugButton.button.onClick.AddListener(() =>
                        {
                            GoToScene(sceneName[0]);
                        });

                        debugButton.label.SetText("Load " + sceneName[0]);
                    }
                }
            }
        }

        //Wrapper for GoToScene with the default transition
        public void GoToScene(string sceneName)
        {
            GoToScene(sceneName, "default");
        }

        public void GoToScene(string sceneName, string transitionId)
        {
            // Calls are ignored while a load runs, or for names not found in the build settings.
            if(!loadingScene && sceneList.Contains(sceneName))
            {
                if (transitionsDict.ContainsKey(transitionId))
                {
                    currentTransition = transitionsDict[transitionId];
                }
                else
                {
                    Debug.LogWarningFormat("Error: Transition not found; reverting to default.");
                    currentTransition = defaultTransition;
                }

                // Close may call CompleteSceneLoad at once (mode None) or after the fade. Either
                // way the flag is read only in Update, once asyncLoad exists.
                currentTransition.Close();
                loadingScene = true;
                LoadScene(sceneName);
            }
        }

        /// <summary>
        /// Loading function to call only when set for complete transition out.
        /// </summary>
        /// <param name="sceneName">Id of scene to load.</param>
        void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            //Clear load conditions.
            sceneLoadConditions.Clear();

            // Unity holds progress at 0.9 while allowSceneActivation is false, so the new scene
            // cannot replace the old one before the transition has covered it.
            asyncLoad = SceneManager.LoadSceneAsync(sceneName, mode);
            asyncLoad.allowSceneActivation = false;

            // Subscribed per load and removed in OnSceneLoaded, so the handler serves exactly this
            // load.
            SceneManager.sceneLoaded += OnSceneLoaded;

            unityEvents.onSceneLoadStart?.Invoke();
        }

        public void OnSceneLoaded(Scene scene, LoadSceneMode _mode)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;

            onSceneLoadedTemp?.Invoke();

            // The same invoke-then-remove pattern, which makes these handlers one-shot.
            if (onSceneLoadedTemp?.GetInvocationList() != null)
            {
                foreach (var item in onSceneLoadedTemp.GetInvocationList())
                {
                    onSceneLoadedTemp -= (System.Action)item;
                }
            }

            // When conditions exist they are checked at once, in case all were already set true
            // during loading.
            if (sceneLoadConditions.Count > 0)
            {
                awaitingSceneConditions = true;
                CheckSceneConditions();
            }
            else
            {
                OnSceneLoadConditionsMet();
            }
        }

        void OnSceneLoadConditionsMet()
        {
            awaitingSceneConditions = false;

            currentTransition.Open();
        }

        public void CompleteSceneLoad()
        {
            allowSceneChange = true;
        }

        /// <summary>
        /// Resetting loadingScene lets the next GoToScene through. Finish hides the animator
        /// object, and then the end event and the one-shot handlers run.
        /// </summary>
        public void CompleteSceneChange()
        {
            loadingScene = false;

            currentTransition.Finish();

            unityEvents.onSceneLoadEnd?.Invoke();

            onSceneChangedTemp?.Invoke();

            if (onSceneChangedTemp?.GetInvocationList() != null)
            {
                foreach (var item in onSceneChangedTemp.GetInvocationList())
                {
                    onSceneChangedTemp -= (System.Action)item;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            if(asyncLoad != null)
            {
                if (loadingScene)
                {
                    // Reported every frame while loading, including the frames spent waiting at
                    // 0.9.
                    unityEvents.onSceneLoadProgress?.Invoke(asyncLoad.progress);

                    // Example: with progress at 0.9 and the transition closed, activation is
                    // switched on once and the flag is cleared.
                    if (asyncLoad.progress >= 0.9f && allowSceneChange)
                    {
                        allowSceneChange = false;

                        asyncLoad.allowSceneActivation = true;
                    }
                }
            }
        }

        #region Load Management

        /// <summary>
        /// New keys start false. An existing key is left as it is, so adding it again does not
        /// reset it.
        /// </summary>
        public void AddSceneLoadCondition(string key)
        {
            if (!sceneLoadConditions.ContainsKey(key))
            {
                sceneLoadConditions.Add(key, false);
            }
        }

        /// <summary>
        /// Unknown keys are ignored. Before sceneLoaded the value is only recorded, and the check
        /// runs then.
        /// </summary>
        public void SetSceneLoadCondition(string key, bool value = true)
        {
            if (sceneLoadConditions.ContainsKey(key))
            {
                sceneLoadConditions[key] = value;
                if (awaitingSceneConditions) CheckSceneConditions();
            }
        }

        /// <summary>
        /// Any false value returns early. When all are true, the transition opens.
        /// </summary>
        void CheckSceneConditions()
        {
            foreach (var item in sceneLoadConditions.Values)
            {
                if (!item)
                {
                    return;
                }
            }

            OnSceneLoadConditionsMet();
        }

        #endregion

        #region Transition Data

        [System.Serializable]
        public class TransitionData
        {
            public string id;
            public Mode mode = Mode.Fade;

            [Header("Fade")]
            public float fadeTime;
            CanvasGroup canvasGroup;

            [Header("Animated")]
            public Animator animator;
            GameObject animatorObj;


            /// <summary>
            /// Setup runs first to resolve the canvas group or animator object. Fade blocks
            /// raycasts while fading to opaque and calls CompleteSceneLoad when done. Animated
            /// shows its object and sets "loading" true, but does not call CompleteSceneLoad here.
            /// </summary>
            public void Close()
            {
                Setup();

                switch (mode)
                {
                    case Mode.None:
                        TransitionManager._instance.CompleteSceneLoad();
                        break;
                    case Mode.Fade:
                        canvasGroup.blocksRaycasts = true;

                        canvasGroup.DOFade(1, fadeTime).OnComplete(() =>
                        {
                            TransitionManager._instance.CompleteSceneLoad();
                        });

                        break;
                    case Mode.Animated:
                        animatorObj.SetActive(true);
                        animator.SetBool("loading", true);
                        break;
                }
            }

            /// <summary>
            /// The reverse of Close: Fade releases raycasts only after fading out, and then calls
            /// CompleteSceneChange.
            /// </summary>
            public void Open()
            {
                Setup();

                switch (mode)
                {
                    case Mode.None:
                        TransitionManager._instance.CompleteSceneChange();
                        break;
                    case Mode.Fade:
                        canvasGroup.DOFade(0, fadeTime).OnComplete(() =>
                        {
                            canvasGroup.blocksRaycasts = false;

                            TransitionManager._instance.CompleteSceneChange();
                        });
                        break;
                    case Mode.Animated:
                        animator.SetBool("loading", false);
                        break;
                }
            }

            /// <summary>
            /// Only the Animated mode has anything to hide here.
            /// </summary>
            public void Finish()
            {
                if (mode == Mode.Animated)
                {
                    animatorObj.SetActive(false);
                }
            }

            /// <summary>
            /// Animated caches its animator's GameObject once and hides it, and Close then shows it
            /// again. Fade takes the manager's fadeCanvasGroup once.
            /// </summary>
            public void Setup()
            {
                if(!animatorObj && mode.Equals(Mode.Animated) && animator)
                {
                    animatorObj = animator.gameObject;

                    animatorObj.SetActive(false);
                }
                else
                {
                    if (!canvasGroup && mode.Equals(Mode.Fade))
                    {
                        canvasGroup = TransitionManager._instance.fadeCanvasGroup;
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Start fires in LoadScene, progress fires each frame in Update, and end fires in
        /// CompleteSceneChange.
        /// </summary>
        [System.Serializable]
        public class Events
        {
            public UnityEvent onSceneLoadStart;
            public UnityEvent onSceneLoadEnd;
            public UnityEvent<float> onSceneLoadProgress;
        }

        #endregion

        /// <summary>
        /// Chooses the branch taken in Close, Open, Finish and Setup.
        /// </summary>
        public enum Mode { None, Fade, Animated }
    }
}
