/*
 * Tags a sticker object with an integer id.
 */
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Engagement
{
    public class StickerBehaviour : MonoBehaviour
    {
        public int id;
    }
}
