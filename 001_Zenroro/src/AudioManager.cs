using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The scene's audio sources and footstep clips, and the mixer volumes; a volume is kept in
/// PlayerPrefs under its mixer parameter's name ("Music", "SFX").
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [SerializeField] private AudioMixer m_mixer;

    public AudioSource UISource;
    public AudioSource StepsSource;
    public AudioSource SFXSource;
    public AudioSource WindSource;
    public AudioSource InteriorsSource;

    public AudioClip FootstepGrass01;
    public AudioClip FootstepGrass02;
    public AudioClip FootstepFloor01;
    public AudioClip FootstepFloor02;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        SetVolume(PlayerPrefs.GetFloat("Music", 1f), "Music");
        SetVolume(PlayerPrefs.GetFloat("SFX", 1f), "SFX");
    }

    /// <summary>
    /// Volume goes from 0 to 1; the mixer takes it in decibels.
    /// </summary>
    public void SetVolume(float volume, string mixer)
    {
        m_mixer.SetFloat(mixer, Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20f);
    }

    public float GetVolume(string mixer)
    {
        return m_mixer.GetFloat(mixer, out float decibels) ? Mathf.Pow(10f, decibels / 20f) : 1f;
    }
}
