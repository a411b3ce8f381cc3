/*
 * Each LateUpdate, turns this object to face the same way as target. With flattenYAxis set, it
 * keeps only the yaw so the object stays upright.
 */
using UnityEngine;

/// <summary>
/// Simple billboard script
/// </summary>
public class LookAtTransform : MonoBehaviour
{
    [SerializeField] public Transform target;
    public bool flattenYAxis = true;

    private void LateUpdate()
    {
        Vector3 forward = target.forward;
        transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        if (flattenYAxis)
        {
            transform.eulerAngles = transform.eulerAngles.y * Vector3.up;
        }
    }
}
