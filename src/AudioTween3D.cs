/*
 * Animates the attached AudioSource's minDistance between minDistance and maxDistance with a
 * DOTween float tween, widening the full-volume radius on fade-in and shrinking it on fade-out.
 */
using DG.Tweening;
using UnityEngine;

public class AudioTween3D : MonoBehaviour
{
    AudioSource audioSource;
    public float tweenTime = 0.5f;
    public float minDistance, maxDistance;
    Tween tween;
    public bool startAtMin = true;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        audioSource.minDistance = startAtMin ? minDistance : maxDistance;
    }

    public void Fade(bool fadeIn)
    {
        // Covers Fade being called before Awake has cached the source.
        if (!audioSource)
            audioSource = GetComponent<AudioSource>();

        // Stops any running fade so two tweens never write minDistance at once.
        tween?.Kill();

        tween = DOVirtual.Float(
            fadeIn ? minDistance : maxDistance,
            fadeIn ? maxDistance : minDistance,
            tweenTime,
            f => audioSource.minDistance = f
        );
    }
}
