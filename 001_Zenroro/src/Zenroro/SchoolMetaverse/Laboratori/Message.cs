/*
 * Inspector-editable message text of Regular or Special type, shown in 2 to 10 lines.
 */
using System;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.Laboratori
{
    [Serializable]
    public struct Message
    {
        public enum MessageType
        {
            Regular, Special
        }


        public MessageType messageType;
        [TextArea(2, 10)] public string message;
    }
}
