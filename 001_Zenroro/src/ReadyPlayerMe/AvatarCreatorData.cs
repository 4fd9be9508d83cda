/*
 * Asset that holds a set of avatar properties and a flag for whether the avatar already exists; it
 * can be created from the asset menu.
 */
using UnityEngine;
using ReadyPlayerMe.AvatarCreator;

namespace ReadyPlayerMe
{
    [CreateAssetMenu(fileName = "AvatarCreatorData", menuName = "Ready Player Me/Avatar Creator Data", order = 1)]
    public class AvatarCreatorData : ScriptableObject
    {
        [SerializeField] public AvatarProperties AvatarProperties;
        [SerializeField] public bool IsExistingAvatar;

        /// <summary>
        /// Runs when the asset is created or loaded and resets the properties to their default
        /// value.
        /// </summary>
        public void Awake()
        {
            AvatarProperties = default(AvatarProperties);
        }
    }
}
