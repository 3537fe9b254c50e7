// Stand-in for the Unity engine's ParticleSystem: a holder of what is set; its modules are structs that write
// through to the system, as Unity's are.
using System;

namespace UnityEngine
{
    public enum ParticleSystemShapeType { Cone = 4, Mesh = 6 }

    public class ParticleSystem : Component
    {
        int m_MaxParticles = 1000;
        float m_RateOverTimeMultiplier = 10f;
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        Mesh m_Mesh;
        public bool playOnAwake;
        [NonSerialized] bool? playing;
        // One set to play on awake plays from the start until it is stopped.
        public bool isPlaying { get { return playing ?? playOnAwake; } }

        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        public MainModule main { get { return new MainModule { ps = this }; } }
        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public ShapeModule shape { get { return new ShapeModule { ps = this }; } }

        public struct MainModule
        {
            internal ParticleSystem ps;
            public int maxParticles { get { return ps.m_MaxParticles; } set { ps.m_MaxParticles = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public float rateOverTimeMultiplier { get { return ps.m_RateOverTimeMultiplier; } set { ps.m_RateOverTimeMultiplier = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem ps;
            public ParticleSystemShapeType shapeType { get { return ps.m_ShapeType; } set { ps.m_ShapeType = value; } }
            public Mesh mesh { get { return ps.m_Mesh; } set { ps.m_Mesh = value; } }
        }
    }
}
