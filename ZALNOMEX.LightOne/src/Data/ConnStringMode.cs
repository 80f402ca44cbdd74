namespace ZALNOMEX.LightOne.Data
{
    /// <summary>
    /// Specify the connection string mode.
    /// </summary>
    public enum ConnStringMode : byte
    {
        /// <summary>
        /// Uses the app.config.
        /// </summary>
        ConfigFile,
        /// <summary>
        /// Uses the code.
        /// </summary>
        Programmatically
    }
}
