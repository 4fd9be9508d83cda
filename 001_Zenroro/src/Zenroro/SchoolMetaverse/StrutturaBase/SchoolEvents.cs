/*
 * Static event hub for the school's load flow: each method raises one event, and some also set a
 * public flag that later code reads. The order differs: SendLoginMessage sets IsLoggedIn before
 * invoking, while AvatarConfirmed, AvatarLoaded and CutsceneEnded invoke first, so their handlers
 * still see the old flag value.
 */
using System;
using UnityEngine;

namespace Zenroro.SchoolMetaverse.StrutturaBase
{
    public class SchoolEvents
    {
        public static event Action<bool> OnLogin;
        public static event Action OnAvatarConfirmed;
        public static event Action OnAvatarLoaded;
        public static event Action OnSchoolLoaded;
        public static event Action OnBusArrival;
        public static event Action OnCutsceneEnded;
        public static event Action OnLogout;
        public static event Action OnBundleLoaded;

        public static bool IsLoggedIn { get; set; }
        public static bool IsSchoolLoaded { get; set; }
        public static bool IsAvatarConfirmed { get; set; }
        public static bool AvatarLoadingCompleted { get; set; }

        /// <summary>
        /// Cached on the first call, because GameObject.Find returns only active objects and this
        /// object is hidden right after it is found.
        /// </summary>
        private static GameObject _connecting;
            
        public static void SendLoginMessage(bool isLogged)
        {
            if (_connecting == null) 
                _connecting = GameObject.Find("Image - Connecting");
            
            _connecting.SetActive(false);    
            // Set before OnLogin fires, so handlers already read the new login state.
            IsLoggedIn = isLogged;

            OnLogin?.Invoke(isLogged);
        }

        public static void AvatarConfirmed()
        {
            OnAvatarConfirmed?.Invoke();
            // Set after the event, so handlers of OnAvatarConfirmed still read false on the first
            // confirmation.
            IsAvatarConfirmed = true;
        }

        public static void AvatarLoaded()
        {
            OnAvatarLoaded?.Invoke();
            AvatarLoadingCompleted = true;
        }

        public static void SchoolLoaded()
        {
            OnSchoolLoaded?.Invoke();
        }

        public static void BusArrived()
        {
            OnBusArrival?.Invoke();
        }

        public static void CutsceneEnded()
        {
            OnCutsceneEnded?.Invoke();
            IsSchoolLoaded = true;
        }

        /// <summary>
        /// Clears the confirmed event, dropping every subscriber.
        /// </summary>
        public static void ClearAvatarConfirmedEvent()
        {
            OnAvatarConfirmed = null;
        }

        public static void Logout()
        {
            OnLogout?.Invoke();
        }
        
        public static void BundleLoaded()
        {
            OnBundleLoaded?.Invoke();
        }
    }
}
