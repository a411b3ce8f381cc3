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
            renderer.material = material;

            color = material.GetColor(emissionKey);

            // Example: a max component of 191/255 gives log2(1) = 0; double that component gives
            // 1.
            intensity = Mathf.Log(255f / (k_MaxByteForOverexposedColor / color.maxColorComponent)) / Mathf.Log(2f);
            // color keeps the base colour at intensity 0, so SetValue(intensity) gives back the source;
            // black has no base colour and stays black.
            float factor = Mathf.Pow(2, -intensity);
            if (color.maxColorComponent > 0) color = new Color(color.r * factor, color.g * factor, color.b * factor, color.a);
        }

        /// <summary>
        /// Scales the base colour by 2^value: the intensity read in Init keeps the source colour, one more
        /// doubles it, one less halves it.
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
