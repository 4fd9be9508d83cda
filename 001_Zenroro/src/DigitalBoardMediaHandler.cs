/*
 * Singleton that sends a file to the reader for its type and keeps at most one reader active,
 * closing the previous reader before it opens the new one. Each reader then loads the file from
 * the given URL on its own.
 */
using System;
using UnityEngine;

public class DigitalBoardMediaHandler : MonoBehaviour {
    // singleton pattern
    public static DigitalBoardMediaHandler Instance { get; private set; }

    [SerializeField] private DBDocumentReader documentReader;
    [SerializeField] private DBImageViewer imageViewer;
    [SerializeField] private DBAudioPlayer audioPlayer;
    [SerializeField] private DBVideoPlayer videoPlayer;
    private IFileReader currentActive;

    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(this);
        }
        else {
            Instance = this;
        }
    }

    public void OpenFileFromUrl(string remotePath, string fileName, FileType fileType) {
        // A FileType with no reader throws here, before the current file is closed, so the board
        // keeps showing that file.
        IFileReader currentFileReader = fileType switch {
            FileType.Audio => audioPlayer,
            FileType.Document => documentReader,
            FileType.Image => imageViewer,
            FileType.Video => videoPlayer,
            _ => throw new NotImplementedException()
        };

        if (currentActive != null) {
            currentActive.CloseFile();
        }

        currentActive = currentFileReader;
        currentActive.OpenFile(fileName, fileType, remotePath);
    }
}
