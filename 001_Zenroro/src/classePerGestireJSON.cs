/// <summary>
/// Newtonsoft shapes for the FAQ reply: a root array of areas, each holding an id, an avatar URL
/// and FAQ entries.
/// </summary>
[System.Serializable]
public class AreaFAQ
{
    [Newtonsoft.Json.JsonProperty("area_id")]
    public string area_id;
    [Newtonsoft.Json.JsonProperty("url_avatar")]
    public string url_avatar;
    public FAQ[] faq;
}

[System.Serializable]
public class RootObject
{
    public AreaFAQ[] faqs;
}
