/*
 * Sets low terrain detail when the scene starts and raises it on the login event, which handles
 * both a successful and a failed login.
 */
using UnityEngine;

namespace Zenroro.SchoolMetaverse.StrutturaBase
{
    public class MasterplanSettings : MonoBehaviour
    {
        [SerializeField] private Terrain terrain;

        private void Start()
        {
            SetMinDistance();
            SchoolEvents.OnLogin += SetMaxDistance;
        }

        private void OnDestroy()
        {
            SchoolEvents.OnLogin -= SetMaxDistance;
        }
    
        private void SetMinDistance()
        {
            terrain.detailObjectDistance = 0;
            terrain.heightmapPixelError = 80;
        }
    
        /// <summary>
        /// The flag is ignored, so any OnLogin, even isLogged false, switches to the higher values.
        /// </summary>
        private void SetMaxDistance(bool isLogged = false)
        {
            terrain.detailObjectDistance = 30;
            terrain.heightmapPixelError = 200;
        }
    }
}
