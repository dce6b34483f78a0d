namespace Aspire.Plugin
{
    /// <summary>Imported with `using static` by TrainingSearchView; no member of it is used.</summary>
    public static class PluginProvider
    {
    }
}
