/// <summary>
/// Extra settings read by BepInEx's ConfigurationManager from a setting's tags; declared by each
/// plugin that uses it, found by name.
/// </summary>
public sealed class ConfigurationManagerAttributes
{
    /// <summary>Only an admin may change the setting; the server's value rules.</summary>
    public bool IsAdminOnly;
}
