// Stand-in for Ready Player Me's avatar creator sample (not the real SDK): the host saves an avatar as the user would.
using System;
using UnityEngine;

namespace ReadyPlayerMe.AvatarCreator
{
    /// <summary>The creator's avatar data; the project only stores it.</summary>
    [Serializable]
    public struct AvatarProperties { }

    public class AvatarCreatorStateMachine : MonoBehaviour
    {
        public event Action<string> AvatarSaved;

        public void RefreshCreator() { }

        /// <summary>Host: the user saves the avatar they made.</summary>
        public void SaveAvatar(string avatarId)
        {
            AvatarSaved?.Invoke(avatarId);
        }
    }
}
