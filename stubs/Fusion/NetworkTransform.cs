// Stand-in for Photon Fusion's NetworkTransform; not the real SDK.
namespace Fusion
{
    /// <summary>Each tick, a copy on another runner takes its state authority's position and rotation.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
        public override void FixedUpdateNetwork()
        {
            if (Object.Source == null) return;
            NetworkBehaviour source = Object.Source.Behaviours[System.Array.IndexOf(Object.Behaviours, this)];
            transform.position = source.transform.position;
            transform.rotation = source.transform.rotation;
        }
    }
}
