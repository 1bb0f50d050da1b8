// Stand-in of the Unity engine: the built-in components and assets the game uses. They hold what
// is set on them and record the calls a test reads back; no physics, rendering or sound is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public enum ForceMode { Force, Acceleration }

    public enum PrimitiveType { Sphere }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Font : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        public Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();

        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { textureScales[name] = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[] { new Material() };

        public Material material { get { return materials[0]; } set { materials[0] = value; } }
    }

    public class TrailRenderer : Renderer
    {
        public int clears;

        public void Clear() { clears++; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Fixed at 60 degrees in this stub, where Unity's fieldOfView is a settable property that
        /// starts at 60.
        /// </summary>
        const float fieldOfView = 60;
        public Color backgroundColor;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.gameObjects)
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.tag == "MainCamera" && go.activeInHierarchy) return c;
                }
                return null;
            }
        }

        /// <summary>Projects through this camera's transform: (0.5, 0.5) is the centre of the view.</summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * Math.Max(Math.Abs(local.z), 1e-4f);
            // x is divided by the same half-height as y, as if the view were square, where Unity
            // also divides it by the camera's aspect ratio.
            return new Vector3(0.5f + 0.5f * local.x / h, 0.5f + 0.5f * local.y / h, local.z);
        }
    }

    public class Animator : Behaviour
    {
        public string state = "";
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void Play(string stateName) { state = stateName; }
        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public int plays;

        /// <summary>
        /// Stays true for good after the first Play in this stub, while in Unity it turns false
        /// once a clip that does not loop ends.
        /// </summary>
        public bool isPlaying { get { return plays > 0; } }

        public void Play() { plays++; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float drag;
        public float angularDrag;
        public Vector3 centerOfMass;
        /// <summary>The forces and torques added since the scene started.</summary>
        public Vector3 addedForce;
        public Vector3 addedTorque;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { addedForce += force; }
        public void AddForce(Vector3 force, ForceMode mode) { addedForce += force; }
        public void AddRelativeForce(Vector3 force) { addedForce += transform.TransformDirection(force); }
        /// <summary>
        /// The position is ignored, so no torque is added, where Unity also turns an off-centre
        /// force into torque.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) { addedForce += force; }
        /// <summary>
        /// Radius and distance are ignored here and the full force is added along the line from the
        /// centre, while Unity weakens it with distance and adds nothing beyond the radius.
        /// </summary>
        public void AddExplosionForce(float force, Vector3 position, float radius) { addedForce += (transform.position - position).normalized * force; }
        public void AddTorque(Vector3 torque) { addedTorque += torque; }
        public void AddRelativeTorque(Vector3 torque) { addedTorque += transform.TransformDirection(torque); }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>What the physics would hand to OnCollisionEnter; made by the caller.</summary>
    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts = new ContactPoint[] { new ContactPoint() };
        public Vector3 relativeVelocity;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 normal;
        public Vector3 point;
    }

    /// <summary>No colliders are simulated: every cast reports no hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return false; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return new RaycastHit[0]; }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            return false;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return false; }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMax;

            public static implicit operator MinMaxCurve(float value) { return new MinMaxCurve { constantMax = value }; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public MinMaxCurve rateOverTime { get { return system.rate; } set { system.rate = value; } }
        }

        internal MinMaxCurve rate;
        public int plays;
        public int emitted;

        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        public void Play() { plays++; }
        public void Emit(int count) { emitted += count; }
    }
}
