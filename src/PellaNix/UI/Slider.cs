/*
 * Wraps a Unity UI slider and records its latest value. Each change is re-raised together with
 * this component's id, so one listener can tell several sliders apart. ShowValue moves the handle
 * without raising either event.
 */
using DG.Tweening;
using PellaNix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PellaNix.UI
{
    public class Slider : MonoBehaviour
    {
        [SerializeField] private string id;
        [SerializeField] private UnityEngine.UI.Slider slider;
        public float Value { get; private set; }

        public UnityEvent<string, float> onSliderValueChanged;
        
        private void OnEnable()
        {
            // Subscribes only while enabled, so a disabled component reports no changes.
            slider?.onValueChanged.AddListener(OnSliderChanged);
        }

        private void OnDisable()
        {
            slider?.onValueChanged.RemoveListener(OnSliderChanged);
        }

        private void OnSliderChanged(float f)
        {
            // Value changes only through notifying slider changes, never through ShowValue.
            Value = f;
            onSliderValueChanged?.Invoke(id, f);
        }

        public void ShowValue(float f)
        {
            slider.SetValueWithoutNotify(f);
        }
    }
}
