/*
 * Relays this object's enable, disable and destroy callbacks to inspector-assigned UnityEvents,
 * each invoked only if it is not null.
 */
using UnityEngine;
using UnityEngine.Events;


public class CallEventOnEnable : MonoBehaviour
{
    public UnityEvent onEnable;
    public UnityEvent onDisable;
    public UnityEvent onDestroy;

    private void OnEnable()
    {
        onEnable?.Invoke();
    }

    private void OnDisable()
    {
        onDisable?.Invoke();
    }

    void OnDestroy()
    {
        onDestroy?.Invoke();
    }
}
