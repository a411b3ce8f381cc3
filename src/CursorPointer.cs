using PellaNix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Cast a ray, either on update or when clicked
/// If hitting an object on the mask, it becomes the target and is cleared when not
/// </summary>
public class CursorPointer : EnabledStatus
{
    public enum RaycastMode
    {
        XYZ,
        XY
    }

    public RaycastMode raycastMode;

    public float raycastLength = 50f;
    /// <summary>
    /// Seconds between casts. The debug line also stays drawn this long.
    /// </summary>
    public float raycastDelta = 0.5f;
    [SerializeField] bool drawDebugLine = true;
    [SerializeField] bool autoRaycastOnUpdate = true;
    [SerializeField] string raycastInputButton;
    [SerializeField] int raycastMouseButton = 0;
    public LayerMask raycastMask;

    public bool IsOverTarget => target != null;

    float raycastTime = 0f;

    Ray ray;
    Ray2D ray2D;

    /// <summary>
    /// The target the cursor ray is pointing on
    /// </summary>
    Transform target;

    [SerializeField] new Camera camera;
    EventSystem eventSystem;


    #region Unity Events
    public Events events;

    [System.Serializable]
    public class Events
    {
        public UnityEngine.Events.UnityEvent<Vector3> onPoint;
        public UnityEngine.Events.UnityEvent<Transform> onPointerEnter;
        public UnityEngine.Events.UnityEvent<Transform> onPointerExit;
        public UnityEngine.Events.UnityEvent<Transform> onClick;
    }
    #endregion

    /// <summary>
    /// With no EventSystem, UI never blocks the ray in CastRay.
    /// </summary>
    private void Start()
    {
        // If no camera, get main
        if (camera == null)
        {
            camera = Camera.main;
        }

        // if no event system, get current
        if (eventSystem == null)
        {
            eventSystem = EventSystem.current;
        }
    }

    void Update()
    {
        if (!statusEnabled)
        {
            return;
        }

        // This is a cooldown; a cast is allowed once it reaches zero or below.
        if (raycastTime > 0f)
        {
            raycastTime -= Time.deltaTime;
        }

        if (raycastTime <= 0f)
        {
            // In auto mode CastRay never gets clicked, so onClick only fires when auto raycasting
            // is off.
            if (autoRaycastOnUpdate)
            {
                CastRay();
                return;
            }
            else if (Input.GetMouseButtonDown(raycastMouseButton) || Input.GetButtonDown(raycastInputButton))
            {
                CastRay(true);
            }
        }
    }

    public void CastRay(bool clicked = false)
    {
        // The cooldown is reset before any early return, so a pointer over UI still waits
        // raycastDelta before the next cast.
        raycastTime = raycastDelta;

        // Dont hit 3d geo if hitting any UI first
        if (eventSystem && eventSystem.IsPointerOverGameObject())
        {
            // target is left as it was, so no exit event fires while the pointer is over UI.
            return;
        }

        switch (raycastMode)
        {
            case RaycastMode.XYZ:
                ray = camera.ScreenPointToRay(Input.mousePosition);

                RaycastHit raycastHit;
                // Only layers in raycastMask count, and a hit farther than raycastLength counts as
                // a miss.
                if (Physics.Raycast(ray, out raycastHit, raycastLength, raycastMask))
                {
                    if (drawDebugLine)
                    {
                        Debug.DrawLine(ray.origin, raycastHit.point, Color.red, raycastDelta);
                    }

                    // Events fire only when the hit transform changes. Staying on the same target
                    // raises nothing, not even onPoint.
                    if (target == null || target != raycastHit.transform)
                    {
                        //on point
                        events.onPoint?.Invoke(raycastHit.point);

                        // wasnt null before but is now pointing tot something else
                        if (target != null)
                        {
                            events.onPointerExit?.Invoke(target);
                        }

                        // always point the new thing, do above so pointer enter is never called with a null
                        target = raycastHit.transform;
                        events.onPointerEnter?.Invoke(target);

                        // onClick fires only when the click lands on a new target.
                        if (clicked)
                        {
                            events.onClick?.Invoke(target);
                        }

                        return;
                    }
                }
                else
                {
                    // if the target was not null, now we should be pointing at nothing but it was before. run pointer exit
                    if (target != null)
                    {
                        events.onPointerExit?.Invoke(target);
                    }

                    target = null;
                }

                break;

            case RaycastMode.XY:
                break;
        }
    }
}
