// Stand-in for the Unity engine's Rigidbody: a plain holder of what is set; there is no physics simulation.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        public Vector3 velocity;
    }
}
