/*
 * JSON shape of a folder listing: the "allFiles" array of file entry strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class FileData {
    [JsonProperty("allFiles")] public List<string> jsonResponseFiles { get; set; }
}
