/*
 * Asset that maps each FileType to its allowed extensions and to the remote folder that holds such
 * files. FileUploader uses it for dialog filters and upload folders, and UIFileScrollView uses the
 * folder name to find the type of the files it lists.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/School/Type Extension Dictionary")]
public class TypeExtensionDictionary : ScriptableObject {
    [field: SerializeField] public List<TypeExtension> typeExtensions { get; private set; }

    private void Awake() {
        // Only a new asset gets the defaults; a loaded one keeps the list edited in the Inspector.
        if (typeExtensions == null || typeExtensions.Count == 0) InitializeDefault();
    }

    private void InitializeDefault() {
        // These folder names must equal the folder passed to the listing request, because
        // UIFileScrollView matches them exactly.
        typeExtensions = new List<TypeExtension> {
            new(FileType.Audio,
                new List<FileExtension>() { FileExtension.Mp3, FileExtension.Wma }, "audio"),
            new(FileType.Document,
                new List<FileExtension>() { FileExtension.Pdf }, "documents"),
            new(FileType.Image,
                new List<FileExtension>() { FileExtension.Jpg }, "images"),
            new(FileType.Video,
                new List<FileExtension>() { FileExtension.Mp4 }, "video")
        };
    }

    [System.Serializable]
    public struct TypeExtension {
        [field: SerializeField] public FileType type { get; private set; }
        [field: SerializeField] public List<FileExtension> extensions { get; private set; }

        [field: SerializeField] public string folderName { get; private set; }

        public TypeExtension(FileType type, List<FileExtension> extensions, string folderName) {
            this.type = type;
            this.extensions = extensions;
            this.folderName = folderName;
        }
    }
}
