namespace SetupBootstrapper
{
    /// <summary>
    /// A language list entry that is not a culture, such as "Use regional settings".
    /// </summary>
    public class CustomCultureInfoObject
    {
        public string NativeName { get; set; }
    }
}
