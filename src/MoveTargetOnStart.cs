/*
 * Each time this object is enabled, a coroutine hides target and one frame later calls
 * Utilities.PlaceAt with target and this transform. It shows target after another frame and
 * disables this object on the frame after that.
 */
using System.Collections;
using PellaNix.Utilities;
using UnityEngine;

public class MoveTargetOnStart : MonoBehaviour
{
    public Transform target;
    public bool moved;
    int frames;
    int frameCount = 20;
    IEnumerator moveTarget;

    void OnEnable()
    {
        MoveTarget();
    }

    void MoveTarget()
    {
        // Restarts any run that is still in progress.
        if (moveTarget != null) StopCoroutine(moveTarget);
        moveTarget = IMoveTarget();
        StartCoroutine(moveTarget);
    }

    IEnumerator IMoveTarget()
    {
        target.gameObject.SetActive(false);
        yield return null;

        Utilities.PlaceAt(target, transform);
        yield return null;
        target.gameObject.SetActive(true);
        yield return null;
        gameObject.SetActive(false);
    }
}
