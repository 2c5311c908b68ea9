namespace Global.Config
{
    internal static class BuildInfo
    {
        /// <summary>
        /// This build's version.
        /// </summary>
        public static string BuildId
        {
            get { return typeof(BuildInfo).Assembly.GetName().Version.ToString(); }
        }
    }
}
