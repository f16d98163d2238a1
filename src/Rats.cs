using UnityEngine;


/// <summary>
/// Runs in edit mode too, so the particles stay in bounds while previewing in the editor.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(ParticleSystem))]
public class Rats : MonoBehaviour {

    private ParticleSystem m_ParticleSystem = null;
    [HideInInspector]
    public ParticleSystem particleSystem {
        get {
            if (m_ParticleSystem == null) {
                m_ParticleSystem = GetComponent<ParticleSystem>();
            }
            return m_ParticleSystem;
        }
    }


    private void Update() {
        if (!Application.isPlaying) {
            KeepParticlesInShapeBounds();
        }
    }

    private void FixedUpdate() {
        if (Application.isPlaying) {
            KeepParticlesInShapeBounds();
        }
    }

    /// <summary>
    /// Particles outside the shape radius are turned back toward the centre while keeping their
    /// speed. Particles inside it are not changed.
    /// </summary>
    private void KeepParticlesInShapeBounds() {
        var shape = particleSystem.shape;
        float radius = shape.radius;
        float sqRadius = radius * radius;
        var center = transform.position + shape.position;
        var particles = new ParticleSystem.Particle[particleSystem.particleCount];

        // GetParticles fills the buffer and returns how many are alive, which is never more than
        // the buffer size. It is called once: each call fills the buffer again over the changes.
        int count = particleSystem.GetParticles(particles);
        for (int i = 0; i < count; ++i) {
            var d = center - particles[i].position;
            if (d.sqrMagnitude < sqRadius)
                continue;
            particles[i].velocity = d.normalized * particles[i].velocity.magnitude;
        }

        particleSystem.SetParticles(particles, particles.Length);
    }
}
