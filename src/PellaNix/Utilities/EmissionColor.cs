using DG.Tweening;
using System;
using UnityEngine;

namespace PellaNix.Utilities
{
    [System.Serializable] 
    public class EmissionColor
    {
        public MeshRenderer renderer;
        public Material sourceMaterial;

        private Material material;
        public float intensity;
        
        private Color color;

        const string emissionKey = "_EmissionColor";
        const byte k_MaxByteForOverexposedColor = 191;

        /// <summary>
        /// Call before SetValue or TweenValue; it builds a per-instance copy of sourceMaterial.
        /// </summary>
        public void Init()
        {
            material = new Material(sourceMaterial);
            renderer.materials[0] = material;

            color = material.GetColor(emissionKey);

            // Example: a max component of 191/255 gives log2(1) = 0; double that component gives
            // 1.
            intensity = Mathf.Log(255f / (k_MaxByteForOverexposedColor / color.maxColorComponent)) / Mathf.Log(2f);
        }

        /// <summary>
        /// Scales the colour read in Init by 2^value: 0 keeps it, 1 doubles it, -1 halves it.
        /// </summary>
        public void SetValue(float value, bool applyValue = false)
        {
            float factor = Mathf.Pow(2, value);
            renderer.materials[0].SetColor(emissionKey, new Color(color.r * factor, color.g * factor, color.b * factor, color.a));

            if (applyValue)
            {
                intensity = value;
            }
        }

        /// <summary>
        /// intensity changes only on completion, so a killed tween leaves it at the start value.
        /// </summary>
        public void TweenValue(float target, float time)
        {
            float tempIntensity = 0;

            DOVirtual.Float(intensity, target, time,
            (f) =>
            {
                tempIntensity = f;
                SetValue(f);
            }).OnComplete(() => {
                intensity = tempIntensity;
            });
        }
    }
}
