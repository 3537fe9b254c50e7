// Stand-in for the Unity engine's Rigidbody: one that is not kinematic is moved by Physics (velocity and gravity).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        public Vector3 velocity;
    }
}
