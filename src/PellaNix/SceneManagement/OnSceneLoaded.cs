/*
 * Keeps a persistent component that runs queued callbacks once, on the next change of active
 * scene. QueueAction adds a handler to a multicast event; on each active-scene change the event is
 * invoked and every handler is then removed, so nothing carries over to a later change. Start
 * queues a handler that logs a test message.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PellaNix.SceneManagement
{
    public class OnSceneLoaded : MonoBehaviour
    {
        public event System.Action actionQueue;
        private void OnEnable()
        {
            SceneManager.activeSceneChanged += OnLoaded;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDisable()
        {
            SceneManager.activeSceneChanged -= OnLoaded;
        }

        private void Start()
        {
            actionQueue += Test;
        }

        void Test()
        {
            Debug.Log("Hello!");
        }

        public void QueueAction(System.Action action)
        {
            actionQueue += action;
        }

        private void OnLoaded(Scene scene, Scene scene2)
        {
            actionQueue?.Invoke();

            // The invocation list is read after Invoke, so a handler queued while the event runs
            // is removed here without having run.
            if (actionQueue?.GetInvocationList() != null)
            {
                foreach (var item in actionQueue.GetInvocationList())
                {
                    actionQueue -= (System.Action)item;
                }
            }
        }
    }
}
