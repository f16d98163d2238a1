// Part of the stand-in for the Unity engine (see Engine.cs): transforms and the math types that the
// scripts use, with Unity's conventions (left-handed, Euler order z, x, y, degrees in 0..360).
using System;
using System.Collections.Generic;
using Numerics = System.Numerics;

namespace UnityEngine {

    /// <summary>
    /// Position and rotation in a hierarchy of objects; there is no scale.
    /// </summary>
    public class Transform : Component {

        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// Setting the parent keeps the world pose.
        /// </summary>
        public Transform parent {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Detach();
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
            }
            PlayerLoop.Refresh(gameObject);
        }

        internal void Detach() {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        /// <summary>
        /// A root object always reports index 0 here, and SetSiblingIndex leaves it alone; Unity
        /// orders root objects within their scene, and both calls act on that order.
        /// </summary>
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index) {
            if (parentTransform == null) {
                return;
            }
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Clamp(index, 0, parentTransform.children.Count), this);
        }

        public Vector3 position {
            get => parentTransform == null ? localPosition : parentTransform.rotation * localPosition + parentTransform.position;
            set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// Turns in local space.
        /// </summary>
        public void Rotate(Vector3 eulers) {
            localRotation *= Quaternion.Euler(eulers);
        }

        public void GetLocalPositionAndRotation(out Vector3 localPosition, out Quaternion localRotation) {
            localPosition = this.localPosition;
            localRotation = this.localRotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }
    }

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public float sqrMagnitude => x * x + y * y;

        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
            Vector3 toTarget = target - current;
            return toTarget.magnitude <= maxDistanceDelta ? target : current + toTarget.normalized * maxDistanceDelta;
        }

        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) {
            return vector.sqrMagnitude > maxLength * maxLength ? vector.normalized * maxLength : vector;
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        private Quaternion(Numerics.Quaternion q) : this(q.X, q.Y, q.Z, q.W) { }

        private Numerics.Quaternion value => new Numerics.Quaternion(x, y, z, w);

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>
        /// Turns z degrees around z, then x around x, then y around y.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) {
            return new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(Numerics.Quaternion.Inverse(q.value));

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
            return new Quaternion(Numerics.Quaternion.Lerp(a.value, b.value, Mathf.Clamp01(t)));
        }

        public static Quaternion LookRotation(Vector3 forward) {
            // A zero forward vector normalizes to NaN here, so the whole result is NaN; Unity logs
            // that the viewing vector is zero and returns the identity.
            Numerics.Vector3 z = Numerics.Vector3.Normalize(new Numerics.Vector3(forward.x, forward.y, forward.z));
            Numerics.Vector3 x = Numerics.Vector3.Cross(Numerics.Vector3.UnitY, z);
            x = x.LengthSquared() < 1e-10f ? Numerics.Vector3.UnitX : Numerics.Vector3.Normalize(x);
            Numerics.Vector3 y = Numerics.Vector3.Cross(z, x);
            var m = new Numerics.Matrix4x4(x.X, x.Y, x.Z, 0f, y.X, y.Y, y.Z, 0f, z.X, z.Y, z.Z, 0f, 0f, 0f, 0f, 1f);
            return new Quaternion(Numerics.Quaternion.CreateFromRotationMatrix(m));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            Numerics.Vector3 r = Numerics.Vector3.Transform(new Numerics.Vector3(v.x, v.y, v.z), q.value);
            return new Vector3(r.X, r.Y, r.Z);
        }

        /// <summary>
        /// The angles that Euler turns back into this rotation, each in 0..360.
        /// </summary>
        public Vector3 eulerAngles {
            get {
                Vector3 f = this * Vector3.forward;
                float ex = MathF.Asin(Math.Clamp(-f.y, -1f, 1f)) * Mathf.Rad2Deg;
                float ey = MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg;
                Vector3 r = Inverse(Euler(ex, ey, 0f)) * this * Vector3.right;
                float ez = MathF.Atan2(r.y, r.x) * Mathf.Rad2Deg;
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
        }

        private static float Wrap(float degrees) {
            float wrapped = (degrees % 360f + 360f) % 360f;
            return wrapped > 359.999f ? 0f : wrapped;
        }
    }

    public static class Mathf {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max; Unity's Mathf.Clamp
        /// never throws and in that case returns min or max.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float Min(float a, float b) => Math.Min(a, b);

        public static float SmoothStep(float from, float to, float t) {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Keyframe {
        public float time, value;

        public Keyframe(float time, float value) {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Straight lines between its keys, held flat outside them.
    /// </summary>
    public class AnimationCurve {

        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = keys;
        }

        public float Evaluate(float time) {
            if (keys.Length == 0) {
                return 0f;
            }
            for (int i = 0; i < keys.Length; i++) {
                if (time <= keys[i].time) {
                    if (i == 0) {
                        return keys[0].value;
                    }
                    float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
