namespace SetupBootstrapper
{
    /// <summary>
    /// Where the installer stands; the default is Initializing, until Burn's detection completes.
    /// </summary>
    public enum InstallationState
    {
        Initializing,
        Waiting,
        Applying,
        Applied,
        Failed
    }
}
