/*
 * Asset holding the coin prefabs, whose list order gives each coin its index, and the sticker
 * prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Engagement
{
    [CreateAssetMenu(fileName = "Collectables", menuName = "Zenroro/Engagement/Collectables")]
    public class CollectablesSO : ScriptableObject
    {
        public List<GameObject> collectables = new List<GameObject>();
        public List<GameObject> stickers = new List<GameObject>();
    }
}
