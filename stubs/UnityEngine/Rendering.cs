// Stand-in for UnityEngine's rendering types. Nothing is drawn: a material records its shader, floats,
// textures and keywords by name, and a particle system records its shape.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class Renderer
    {
        /// <summary>
        /// One fixed material with no setter in this stub; Unity's renderer.material makes a
        /// per-renderer copy on first access and can be assigned.
        /// </summary>
        public Material material { get; } = new Material();

        public bool enabled { get; set; } = true;
    }

    [Serializable]
    public class Material
    {
        public Shader shader { get; set; }

        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public readonly List<string> keywords = new List<string>();

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            floats[Shader.s_propertyNames[nameID]] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
            {
                keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }
    }

    public class Shader : Object
    {
        internal static readonly List<string> s_propertyNames = new List<string>();

        public static int PropertyToID(string name)
        {
            if (!s_propertyNames.Contains(name))
            {
                s_propertyNames.Add(name);
            }
            return s_propertyNames.IndexOf(name);
        }
    }

    public class Texture : Object
    {
    }

    public class ParticleSystem : Component
    {
        internal Vector3 m_shapeScale = new Vector3(1f, 1f, 1f);

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        /// <summary>
        /// Like Unity's, a copy of the module still writes to its particle system.
        /// </summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem m_system;

            internal ShapeModule(ParticleSystem system)
            {
                m_system = system;
            }

            public Vector3 scale
            {
                get { return m_system.m_shapeScale; }
                set { m_system.m_shapeScale = value; }
            }
        }
    }
}
