/*
 * Connects the music and SFX sliders to AudioManager, saving each value in PlayerPrefs, reloads
 * the sliders whenever the panel is enabled, and lets a logout button clear login flags and cached
 * school, user and multiplayer statics.
 */
using Zenroro.OnDemand.Runtime;
using Zenroro.SchoolMetaverse.StrutturaBase;
using Zenroro.UrlSystem.Runtime.Utility;
using Fusion;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
    [SerializeField] Slider m_musicSlider;
    [SerializeField] Slider m_sfxSlider;
    [SerializeField] Button m_logoutButton;
    // Start is called before the first frame update
    void Start()
    {
        // The string is both the PlayerPrefs key and the AudioManager mixer name.
        m_musicSlider.onValueChanged.AddListener(a => SetVolume(m_musicSlider.value, "Music"));
        m_sfxSlider.onValueChanged.AddListener(a => SetVolume(m_sfxSlider.value, "SFX"));

        m_logoutButton.onClick.AddListener(() =>
        {
            // Listeners are cleared first so a second click cannot run Logout again; Start runs
            // only once, so the button does nothing afterwards.
            m_logoutButton.onClick.RemoveAllListeners();
            Logout();
        });
    }

    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, so this load fires no listener; on later
        // enables a changed value triggers SetVolume.
        SetupSlider();
    }

    void SetVolume(float volume, string mixer)
    {
        PlayerPrefs.SetFloat(mixer, volume);
        AudioManager.Instance.SetVolume(volume, mixer);
    }

    float GetVolume(string mixer)
    {
        return AudioManager.Instance.GetVolume(mixer);
    }

    void SetupSlider()
    {
        m_musicSlider.value = GetVolume("Music");
        m_sfxSlider.value = GetVolume("SFX");
    }

    private void Logout()
    {
        // SchoolEvents.Logout is called before its flags are reset, and then every cached static
        // below is set to null or false.
        SchoolEvents.Logout();
        SchoolEvents.IsAvatarConfirmed = false;
        SchoolEvents.IsLoggedIn = false;
        SchoolEvents.IsSchoolLoaded = false;
        SchoolEvents.AvatarLoadingCompleted = false;

        StaticSchoolData.id_scuola = null;
        StaticSchoolData.name_scuola = null;
        StaticSchoolData.link_sportello = null;

        StaticSchoolData.modulo_ingresso = false;
        StaticSchoolData.modulo_comunicazione_multipla = false;
        StaticSchoolData.modulo_personalizzato_apprendimento = false;
        StaticSchoolData.modulo_eventi = false;
        StaticSchoolData.modulo_segreteria = false;
        StaticSchoolData.modulo_spazio_docenti = false;
        StaticSchoolData.modulo_classi_innovative = false;
        StaticSchoolData.aule = null;

        StaticUserData.username = null;
        StaticUserData.avatar = null;
        Zenroro.Orientamento.SchoolListData.LoadedSchool = null;
        StaticheFusion.isMultiplayerActive = false;
        StaticheFusion.LastValidPosition = null;
    }
}
