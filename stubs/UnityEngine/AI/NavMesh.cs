// Stand-in for the Unity engine's NavMesh, NavMeshHit and NavMeshPath: the whole ground is walkable, so sampling
// answers the point itself and a path is the straight line to its target.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }
}
