// Stand-in for the Unity engine (not the real engine): UnityEngine.Networking, imported by the game but otherwise unused.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Unity's namespace holds UnityWebRequest; this stub defines no usable type.
    /// </summary>
    internal static class NetworkingNamespace { }
}
