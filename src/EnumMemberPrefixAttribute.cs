using System;

/// <summary>
/// The prefix that the editor data puts before the member names of this enum, for example
/// "task." in "task.KillEnemies".
/// </summary>
[AttributeUsage(AttributeTargets.Enum)]
public class EnumMemberPrefixAttribute : Attribute
{
    public string Prefix { get; private set; }

    public EnumMemberPrefixAttribute(string prefix)
    {
        Prefix = prefix;
    }
}
