namespace CyneRex.AI.McpHosting
{
    /// <summary>
    /// Reads the key the host hands a sidecar through its standard input.
    /// </summary>
    public static class InheritedTokenReader
    {
        /// <summary>
        /// The first line, trimmed; nothing read gives an empty key.
        /// </summary>
        public static string ReadFrom(TextReader reader)
        {
            return reader.ReadLine()?.Trim() ?? string.Empty;
        }
    }
}
