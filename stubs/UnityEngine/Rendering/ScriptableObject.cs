// Stand-in for the Unity engine's ScriptableObject: a data asset with no scene object.
namespace UnityEngine
{
    public class ScriptableObject : Object { }
}
