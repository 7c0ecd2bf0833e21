// Stand-in for Unity's physics queries, rigidbody, audio, particles, camera and lights: written from
// what src/ calls. Renderer, audio device and physics simulation are plain: they keep the values set on
// them, and a sound or an effect prints one line with the game time. It is not the engine.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public static class Physics
    {
        /// <summary>The enabled colliders of active objects on the mask's layers whose position lies within the radius.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            var found = Host.objects.Where(go => go.activeSelf && (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.GetComponents<Collider>())
                .Where(c => c && c.enabled && (c.transform.position - position).magnitude <= radius)
                .Take(results.Length).ToArray();
            found.CopyTo(results, 0);
            return found.Length;
        }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; }

        /// <summary>Host-side: a contact at this relative velocity, delivered as OnCollisionEnter.</summary>
        public Collision(Vector3 relativeVelocity) => this.relativeVelocity = relativeVelocity;
    }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyInterpolation interpolation;

        // No simulation runs here, so there is nothing to put to sleep or wake.
        public void Sleep() { }
        public void WakeUp() { }
    }

    public class AudioClip : Object
    {
        public float length { get; }

        /// <summary>Host-side: a blank placeholder clip with a length.</summary>
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        public void Play() => Sound($"plays {clip?.name}");
        public void Stop() => Sound($"stops");
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Sound($"plays {clip.name} once at volume {volumeScale:0.00}");

        private void Sound(FormattableString what) => Host.Log($"sound: {name} {what}{(AudioListener.pause ? " (audio paused)" : "")}");
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public MainModule main { get; } = new MainModule();

        public void Play() => Host.Log($"effect: {name} plays at {transform.position}");
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Host.Log($"effect: {name} stops");

        public class MainModule
        {
            public float duration = 1f;
            public MinMaxCurve startLifetime = new MinMaxCurve(1f);
        }

        public struct MinMaxCurve
        {
            public float constantMax;
            public MinMaxCurve(float constant) => constantMax = constant;
        }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;

        public static Camera main => Host.objects.SelectMany(go => go.GetComponents<Camera>()).FirstOrDefault(c => c.isActiveAndEnabled);
    }

    public class Material : Object
    {
        /// <summary>Host-side: a blank placeholder material.</summary>
        public Material(string name) => this.name = name;
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public static class DynamicGI
    {
        // Nothing is lit here, so there is no environment lighting to refresh.
        public static void UpdateEnvironment() { }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }
}
