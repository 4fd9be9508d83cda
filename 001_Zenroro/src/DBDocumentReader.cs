/*
 * Fills the Document slot of IFileReader; both OpenFile and CloseFile do nothing.
 */
using UnityEngine;

public class DBDocumentReader : MonoBehaviour, IFileReader {
    public void OpenFile(string fileName, FileType fileType, string url) { }
    public void CloseFile() { }
}
