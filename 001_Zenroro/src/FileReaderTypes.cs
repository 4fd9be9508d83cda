/// <summary>
/// Supported file extensions and media categories, plus a contract to open a named file from a URL
/// and close it.
/// </summary>
public enum FileExtension
{
    Mp4 = 0,
    Mp3 = 1,
    Wma = 2,
    Jpg = 3,
    Pdf = 4
}

public enum FileType
{
    Audio = 0,
    Document = 1,
    Image = 2,
    Video = 3
}

public interface IFileReader
{
    void OpenFile(string fileName, FileType fileType, string url);
    void CloseFile();
}
