// Part of the stand-in for the Unity engine (see Engine.cs): plain physics in which every collider
// is a sphere, sound as printed lines, particles, rendering as state only, events, scenes, UI and
// a camera that cuts without blending.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine {

    public class Collider : Component {
        public bool isTrigger;
        public float radius = 0.5f;

        internal bool Overlaps(Collider other, Vector3 position) {
            return Vector3.Distance(position, other.transform.position) < radius + other.radius;
        }
    }

    public class CapsuleCollider : Collider { }

    public class CharacterController : Collider {

        public Vector3 velocity { get; private set; }

        /// <summary>
        /// A move shorter than 0.001 does not move; one that would take it deeper into a solid
        /// collider of another object is refused.
        /// </summary>
        public void Move(Vector3 motion) {
            velocity = Vector3.zero;
            Vector3 target = transform.position + motion;
            if (motion.magnitude < 0.001f || Physics.Colliders().Any(other =>
                    !other.isTrigger && other.gameObject != gameObject && Overlaps(other, target) &&
                    Vector3.Distance(target, other.transform.position) < Vector3.Distance(transform.position, other.transform.position))) {
                return;
            }
            transform.position = target;
            velocity = motion / Time.deltaTime;
        }
    }

    public class Rigidbody : Component {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public Vector3 velocity;

        public void AddForce(Vector3 force) {
            velocity += force * Time.fixedDeltaTime / mass;
        }
    }

    internal static class Physics {

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static List<Collider> Colliders() => PlayerLoop.Live<Collider>();

        /// <summary>
        /// Moves the bodies, then sends OnTriggerEnter and OnTriggerExit to both objects when a
        /// trigger and another collider begin or cease to overlap.
        /// </summary>
        internal static void Simulate() {
            foreach (Rigidbody body in PlayerLoop.Live<Rigidbody>().Where(b => !b.isKinematic)) {
                if (body.useGravity) {
                    body.velocity += new Vector3(0f, -9.81f, 0f) * Time.fixedDeltaTime;
                }
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            }
            List<Collider> colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++) {
                for (int j = i + 1; j < colliders.Count; j++) {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b, a.transform.position)) {
                        now.Add((a, b));
                    }
                }
            }
            foreach (var (a, b) in now.Except(touching)) {
                PlayerLoop.SendToObject(a.gameObject, "OnTriggerEnter", b);
                PlayerLoop.SendToObject(b.gameObject, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in touching.Except(now).Where(p => p.Item1 != null && p.Item2 != null)) {
                PlayerLoop.SendToObject(a.gameObject, "OnTriggerExit", b);
                PlayerLoop.SendToObject(b.gameObject, "OnTriggerExit", a);
            }
            touching = now;
        }
    }

    /// <summary>
    /// The speakers: Play prints "sound: " and the object's name.
    /// </summary>
    public class AudioSource : Behaviour {
        public bool loop;

        /// <summary>
        /// There are no clips, so only a looping source goes on playing.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = loop;
            Console.WriteLine("sound: " + name);
        }

        public void Stop() {
            isPlaying = false;
        }
    }

    public class Light : Behaviour { }

    public class Canvas : Behaviour { }

    public class Camera : Behaviour {

        /// <summary>
        /// The first live camera; it takes the pose of the live CinemachineCamera enabled last.
        /// </summary>
        public static Camera main => PlayerLoop.Live<Camera>().FirstOrDefault();
    }

    public class Material : Object {
        public Material(string name) {
            this.name = name;
        }
    }

    public class MeshRenderer : Component {
        public bool enabled = true;
        private List<Material> list = new List<Material>();

        public Material[] materials {
            get => list.ToArray();
            set => list = new List<Material>(value);
        }

        public void SetMaterials(List<Material> materials) {
            list = new List<Material>(materials);
        }
    }

    /// <summary>
    /// Particles in world space that move with their velocity each frame.
    /// </summary>
    public class ParticleSystem : Component {

        public struct Particle {
            public Vector3 position;
            public Vector3 velocity;
        }

        public class ShapeModule {
            public float radius = 1f;
            public Vector3 position;
        }

        private Particle[] particles = new Particle[0];

        public ShapeModule shape { get; } = new ShapeModule();

        public int particleCount => particles.Length;

        public int GetParticles(Particle[] buffer) {
            int count = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, count);
            return count;
        }

        public void SetParticles(Particle[] buffer, int size) {
            particles = buffer.Take(size).ToArray();
        }

        /// <summary>
        /// New particles start at the shape's centre and run off level at 1 unit a second.
        /// </summary>
        public void Emit(int count) {
            for (int i = 0; i < count; i++) {
                float angle = Random.Range(0f, 2f * MathF.PI);
                var particle = new Particle { position = transform.position + shape.position, velocity = new Vector3(MathF.Cos(angle), 0f, MathF.Sin(angle)) };
                particles = particles.Append(particle).ToArray();
            }
        }

        internal void Simulate(float deltaTime) {
            for (int i = 0; i < particles.Length; i++) {
                particles[i].position += particles[i].velocity * deltaTime;
            }
        }
    }
}

namespace UnityEngine.Events {

    public delegate void UnityAction();

    public class UnityEvent {

        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call) {
            listeners.Remove(call);
        }

        /// <summary>
        /// Calls the listeners there are when it starts; an exception is logged.
        /// </summary>
        public void Invoke() {
            foreach (UnityAction listener in listeners.ToArray()) {
                try {
                    listener();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement {

    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName) {
            PlayerLoop.sceneToLoad = sceneName;
        }

        public static Scene GetActiveScene() => new Scene { name = PlayerLoop.activeScene };
    }
}

namespace UnityEngine.UI {

    public class Button : Behaviour {
        public UnityEvent onClick = new UnityEvent();
    }

    public class RawImage : Behaviour {
        public Color color = Color.white;
    }
}

namespace Unity.Cinemachine {
    using UnityEngine;

    public struct CameraTarget {
        public Transform TrackingTarget;
    }

    /// <summary>
    /// Follows its target's position; the main camera cuts to the one enabled last.
    /// </summary>
    public class CinemachineCamera : Behaviour {

        public CameraTarget Target;

        public bool IsParticipatingInBlend() => false;

        internal static void Follow() {
            List<CinemachineCamera> cameras = PlayerLoop.Live<CinemachineCamera>();
            foreach (CinemachineCamera camera in cameras.Where(c => c.Target.TrackingTarget != null)) {
                camera.transform.position = camera.Target.TrackingTarget.position;
            }
            CinemachineCamera current = cameras.OrderBy(c => c.liveSince).LastOrDefault();
            Camera main = Camera.main;
            if (current != null && main != null) {
                main.transform.position = current.transform.position;
                main.transform.rotation = current.transform.rotation;
            }
        }
    }
}
