using System.Collections.Concurrent;
using UnityEngine;

// Main Thread Execution Class
/// <summary>
/// This main thread worker allows you to enqueue tasks from other threads and have them run in the main unity thread.
/// </summary>
internal class UnityMainThread : MonoBehaviour
{
    /// <summary>
    /// The last instance to wake is the one reached through this field.
    /// </summary>
    internal static UnityMainThread wkr;

    ConcurrentQueue<System.Action> jobs = new ConcurrentQueue<System.Action>();

    private void Awake()
    {
        wkr = this;
    }

    private void Update()
    {
        // Drains the whole queue each frame. Jobs enqueued by a running job also run in the same
        // frame.
        while (jobs.TryDequeue(out System.Action job))
        {
            job.Invoke();
        }
    }

    internal void AddJob(System.Action newJob)
    {
        jobs.Enqueue(newJob);
    }
}
