/*
 * Finds and drives the receiver an object can interact with. Raycast fires a grid of rays, each
 * cut short at the first obstacle, and makes the first receiver hit the selected target, calling
 * Deselect on the old one and Select on the new one. A listed input button pressed this frame, or
 * a direct StartInteraction call, hands the emitter, the target and a key to the
 * InteractionManager singleton, which is created on demand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PellaNix.Interaction
{
    public class InteractionEmitter : InteractionParticipant
    {
        [Header("Emitter")]
        public RaycastMode castMode = RaycastMode.Raycast3D;
        public LayerMask raycastLayer;
        public LayerMask obstacleLayer;
        public Events events;

        /// <summary>
        /// Rays per axis and the size of the area they span, both measured along transform.right
        /// and transform.up.
        /// </summary>
        public Vector2 raycastCount = new Vector2(1, 1);
        public Vector2 raycastArea = new Vector2(0, 0);
        private Vector2 raycastDelta = new Vector2(0, 0);
        public float raycastMaxLength = 1;
        public Color raycastDrawColor = Color.white;

        public List<string> listenedInputs = new List<string>();

        public InteractionReceiver currentTarget { get; private set; }

        [System.Serializable]
        public class Events
        {
            public UnityEvent onEmit;
            public UnityEvent onInteract;
        }

        public enum RaycastMode
        {
            Raycast3D,
            Raycast2D
        }

        public void SetCurrentTarget(InteractionReceiver r)
        {
            currentTarget = r;
        }

        public virtual void Emit()
        {
            events.onEmit?.Invoke();
        }

        private InteractionReceiver Cast(Vector3 origin, Vector3 direction, float rayTime = -1)
        {
            InteractionReceiver receiver = null;

            if (castMode == RaycastMode.Raycast3D)
            {
                float obstacleCheckDist = raycastMaxLength;
                // The target ray is limited to the distance of the nearest obstacle, so a receiver
                // behind a wall is not found.
                if (Physics.Raycast(origin, direction, out RaycastHit hit, raycastMaxLength, obstacleLayer)) obstacleCheckDist = Vector3.Distance(origin, hit.point);

                // Without a rayTime, the debug ray lasts one frame.
                Debug.DrawRay(origin, direction * obstacleCheckDist, raycastDrawColor, rayTime >= 0 ? rayTime : Time.deltaTime);

                if (Physics.Raycast(origin, direction, out RaycastHit targetHit, obstacleCheckDist, raycastLayer))
                {
                    // The InteractionReceiver must sit on the hit transform itself, because
                    // GetComponent searches neither parents nor children.
                    receiver = targetHit.transform.GetComponent<InteractionReceiver>();
                }
            }

            return receiver;
        }

        public void Raycast(Vector3 origin, Vector3 direction, float rayTime = -1)
        {
            // Moves origin from the grid's centre to its corner, half the area back along each
            // axis.
            origin -= transform.right * raycastArea.x / 2 + transform.up * raycastArea.y / 2;
            // For example, area.x 2 with count.x 3 gives a spacing of 1, so the rays sit at -1, 0
            // and +1 from the centre.
            raycastDelta.x = (raycastCount.x > 1) ? raycastArea.x / (raycastCount.x - 1) : raycastArea.x;
            raycastDelta.y = (raycastCount.y > 1) ? raycastArea.y / (raycastCount.y - 1) : raycastArea.y;

            InteractionReceiver r = null;

            // Stops at the first ray that hits a receiver, so the lowest and leftmost grid
            // position wins. The grid offsets run along transform.right/up, as the corner shift does.
            for (int x = 0; x < raycastCount.x && r == null; x++)
                for (int y = 0; y < raycastCount.y && r == null; y++)
                {
                    r = Cast(origin + transform.right * (raycastDelta.x * x) + transform.up * (raycastDelta.y * y), direction, rayTime);
                }

            SelectTarget(r);
        }

        public void SelectTarget(InteractionReceiver target)
        {
            // A null target just deselects the current one, and passing the same target again
            // fires nothing.
            if (currentTarget != target)
            {
                currentTarget?.Deselect();
                currentTarget = target;
                currentTarget?.Select();
            }
        }

        public void StartInteraction(string key = "default")
        {
            if (currentTarget != null)
            {
                events.onInteract?.Invoke();
                CheckManager();
                InteractionManager._Instance.CreateInteraction(this, currentTarget, key);
            }
        }

        private void CheckManager()
        {
            if (InteractionManager._Instance != null) return;
            // AddComponent runs the new manager's Awake immediately, so _Instance is set before
            // StartInteraction uses it.
            new GameObject().AddComponent<InteractionManager>();
        }

        private void CheckInputs()
        {
            foreach(string input in listenedInputs)
            {
                if (Input.GetButtonDown(input))
                {
                    StartInteraction(input);
                    break;
                }
            }
        }

        public virtual void Update()
        {
            if (Input.anyKey) CheckInputs();
        }
    }
}
