/*
 * Holds the inspector-assigned graphics that the multi-image button and selectable tint together.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiImageTargetGraphics : MonoBehaviour
{
    [SerializeField] Graphic[] targetGraphics;

    public Graphic[] GetTargetGraphics { get => targetGraphics; }
}
