/// <summary>
/// The logged-in user; avatar is the Ready Player Me avatar id, null when the user has none.
/// </summary>
public static class StaticUserData
{
    public static string username;
    public static string avatar;
}
