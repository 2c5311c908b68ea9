using System.Collections.Generic;

namespace Diagnostic.Bundle
{
    internal sealed class BundleResult
    {
        /// <summary>
        /// False when the archive could not be written.
        /// </summary>
        public bool Succeeded { get; set; }
        public string ZipPath { get; set; }
        public List<string> Errors { get; } = new List<string>();
    }
}
