namespace Evvaro.Design
{
    /// <summary>
    /// What a default instance from DefaultProvider is made for.
    /// </summary>
    public enum DefaultUsage
    {
        Key,
        Value,
    }
}
