// Stand-in for UnityEngine rendering: renderers and materials keep their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        /// <summary>Black (0,0,0,0) for a name never set.</summary>
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[1];
        [System.NonSerialized] List<Material> own;

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        /// <summary>The renderer's own copy of its first material, made on first read.</summary>
        public Material material
        {
            get => materials.Length > 0 ? materials[0] : null;
            set => sharedMaterial = value;
        }

        /// <summary>A new array of the renderer's own copies, made on first read; writing an element changes nothing.</summary>
        public Material[] materials
        {
            get
            {
                own ??= new List<Material>();
                for (int i = 0; i < sharedMaterials.Length; i++)
                {
                    Material m = sharedMaterials[i];
                    if (m != null && !own.Contains(m))
                    {
                        sharedMaterials[i] = new Material(m);
                        own.Add(sharedMaterials[i]);
                    }
                }
                return (Material[])sharedMaterials.Clone();
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }
}
