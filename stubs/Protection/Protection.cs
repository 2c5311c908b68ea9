// Stand-in for the protection tool's runtime (outside code that can't be had here). It keeps the
// calls of the protected code working: the hidden string table stays hidden (every id gives an
// empty string), AES and hashing are real, and embedded assemblies are loaded when asked for.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Bootstrap
{
    public static class Bootstrapper
    {
        /// <summary>
        /// The tool's marker call; it has no work to do.
        /// </summary>
        public static void DoNothing()
        {
        }
    }
}

namespace EmbeddedResources
{
    public static class EmbeddedAssemblyLoader
    {
        private static bool initialized;

        /// <summary>
        /// Once per process: an assembly the runtime can't find is loaded from a manifest resource
        /// named after it (Name.dll) in any loaded assembly.
        /// </summary>
        public static void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string resource = new AssemblyName(args.Name).Name + ".dll";
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    foreach (string name in assembly.GetManifestResourceNames())
                    {
                        if (!name.EndsWith(resource, StringComparison.OrdinalIgnoreCase))
                            continue;
                        using (Stream stream = assembly.GetManifestResourceStream(name))
                        using (MemoryStream buffer = new MemoryStream())
                        {
                            stream.CopyTo(buffer);
                            return Assembly.Load(buffer.ToArray());
                        }
                    }
                }
                return null;
            };
        }
    }
}

namespace Licensing.Verification
{
    public static class LicenseValidator
    {
        /// <summary>
        /// The hidden string table: nothing is decoded here, so every id gives an empty string.
        /// </summary>
        public static string DecryptString(int id)
        {
            return string.Empty;
        }

        public static SymmetricAlgorithm CreateAesProvider()
        {
            return Aes.Create();
        }

        /// <summary>
        /// SHA-256 of the bytes: 32 bytes, so callers may read indexes up to 15.
        /// </summary>
        public static byte[] HashBytes(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }
    }
}
