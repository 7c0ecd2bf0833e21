// Stand-in for the Scriptable Render Pipeline's volumes and URP's colour adjustments and decals:
// written from what src/ calls. Nothing is rendered; they keep the values set on them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile profile;
        public float weight = 1f;
    }

    public class VolumeComponent : Object { }

    public class VolumeProfile : Object
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        /// <summary>Host-side: adds an override, as the profile asset holds it.</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class FloatParameter
    {
        public float value;
        public FloatParameter(float value) => this.value = value;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public class DecalProjector : Behaviour
    {
        public float fadeFactor = 1f;
    }
}
