/*
 * Streams video from a URL with Unity's VideoPlayer. OpenFile sets the URL, hooks the prepare and
 * error events and calls Prepare, and once preparation is done the screen is sized to the video
 * and playback starts. CloseFile hides the screen, stops playback and unhooks both events.
 */
using UnityEngine;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public class DBVideoPlayer : MonoBehaviour, IFileReader {
    private VideoPlayer player;
    [SerializeField] private DigitalBoardScreen screen;

    private void Start() {
        player = GetComponent<VideoPlayer>();
    }

    public void OpenFile(string fileName, FileType fileType, string url) {
        player.url = url;
        player.prepareCompleted += OnPrepareCompleted;
        player.errorReceived += OnErrorReceived;
        player.Prepare();
    }

    public void CloseFile() {
        screen.gameObject.SetActive(false);
        player.Stop();
        // Unhooking here keeps handlers from piling up, since each OpenFile adds them again.
        player.prepareCompleted -= OnPrepareCompleted;
        player.errorReceived -= OnErrorReceived;
        player.url = "";
    }

    private void OnPrepareCompleted(VideoPlayer source) {
        screen.ResizeScreenRenderer(source.width, source.height);
        source.Play();
        screen.gameObject.SetActive(true);
    }

    private void OnErrorReceived(VideoPlayer source, string message) {
        Debug.LogError(message);
    }

    private void OnDestroy() {
        CloseFile();
    }
}
