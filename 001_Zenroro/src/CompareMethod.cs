/// <summary>
/// Two comparison choices: by name (0) or by tag (1).
/// </summary>
public enum CompareMethod
{
    Name = 0,
    Tag = 1
}
