using UnityEngine;

namespace Zenroro.SchoolMetaverse.Engagement
{
    /// <summary>
    /// A collectable coin; index is its slot in CollectablesSO and in the tracked coins.
    /// </summary>
    public class Coin : MonoBehaviour
    {
        public int index;
    }
}
