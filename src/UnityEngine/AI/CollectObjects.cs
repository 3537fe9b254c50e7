/*
 * Lists three options in UnityEngine.AI: All, Volume and Children.
 */
namespace UnityEngine.AI
{
    public enum CollectObjects
    {
        All,
        Volume,
        Children
    }
}
