/*
 * Holds a 32-byte key and an RSA key, fills them from a key file, a key string or fresh random
 * bytes, and writes them back as one line of text. LoadKey and ImportKey both set keyBytes; their
 * "base64key|xml" form also sets keyXml and a new rsa instance. SaveKey and ToString produce that
 * same "base64key|xml" text. usesBinaryFormat is set true by a 32-byte file or a 96-character
 * string, and false by the text and random-key forms. Rsa() creates a provider on demand, so
 * ExportKeyString can still export a public key when none was loaded.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using System.Security.Principal;
namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        internal sealed partial class ByteEncoder
        {
            /// <summary>
            /// May stay null until a text key is loaded, a random key is made, SetRsa is called or
            /// Rsa() creates one.
            /// </summary>
            private RSACryptoServiceProvider rsa;

            /// <summary>
            /// Empty after construction; every LoadKey or ImportKey path fills it, with 32 bytes
            /// except in the base64 text form, where its length is that of the decoded data.
            /// </summary>
            private byte[] keyBytes;

            private string keyXml;

            private bool usesBinaryFormat;

            internal void LoadKey(string path)
            {
                // A file of exactly 32 bytes is taken as a raw key; any other length is read
                // as text "base64key|xml". Any failure, including a missing file, a missing '|'
                // or bad base64, reaches the caller.
                Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryReader reader = new BinaryReader(stream);
                bool loaded = false;
                // The stream is still open, so Length is the size of the file on disk.
                if (reader.BaseStream.Length == 32)
                {
                    keyBytes = new byte[reader.BaseStream.Length];
                    keyBytes = reader.ReadBytes((int)reader.BaseStream.Length);
                    loaded = true;
                    usesBinaryFormat = true;
                }
                // The binary reader and stream are closed before the text path reopens the same
                // file with a StreamReader.
                reader.Close();
                stream.Close();
                if (!loaded)
                {
                    usesBinaryFormat = false;
                    using (StreamReader textReader = new StreamReader(path))
                    {
                        string line = textReader.ReadLine();
                        string separator = "|";
                        // Only the first line is read; parts[1] throws when the line has no '|'.
                        string[] parts = line.Split(separator.ToCharArray());
                        keyBytes = Convert.FromBase64String(parts[0]);
                        keyXml = parts[1];
                        rsa = new RSACryptoServiceProvider();
                        rsa.FromXmlString(keyXml);
                        // When the stored XML is not the same length as the provider's public-only
                        // export, keyXml is replaced by ToXmlString(true), the export that
                        // includes private parameters; otherwise the text is kept as read.
                        if (keyXml.Length != rsa.ToXmlString(false).Length)
                        {
                            keyXml = rsa.ToXmlString(true);
                        }
                    }
                }
            }

            /// <summary>
            /// Accepts three shapes after trimming: 32 characters, each cast straight to one
            /// byte; 96 characters, read as 32 groups of three; or "base64key|xml". An empty
            /// string makes a fresh random 32-byte key; any other text throws.
            /// </summary>
            internal void ImportKey(string key)
            {
                key = key.Trim();
                if (key != string.Empty)
                {
                    if (key.Length == 32)
                    {
                        keyBytes = new byte[32];
                        for (int index = 0; index < 32; index++)
                        {
                            // Each char keeps only its low 8 bits, so 'A' gives 65. A character
                            // above U+00FF loses its high byte. usesBinaryFormat is left as it was
                            // in this branch.
                            keyBytes[index] = (byte)key.ToCharArray()[index];
                        }
                    }
                    else if (key.Length == 96)
                    {
                        keyBytes = new byte[32];
                        for (int index = 0; index < 32; index++)
                        {
                            // Group i covers characters i*3 to i*3+2, so byte 5 comes from
                            // characters 15 to 17.
                            keyBytes[index] = ParseByte(key.Substring(index * 3, 3));
                        }
                        usesBinaryFormat = true;
                    }
                    else
                    {
                        usesBinaryFormat = false;
                        string separator = "|";
                        string[] parts = key.Split(separator.ToCharArray());
                        keyBytes = Convert.FromBase64String(parts[0]);
                        keyXml = parts[1];
                        rsa = new RSACryptoServiceProvider();
                        rsa.FromXmlString(keyXml);
                        // This is the same length test as in LoadKey, so a string import and a
                        // file load store keyXml the same way.
                        if (keyXml.Length != rsa.ToXmlString(false).Length)
                        {
                            keyXml = rsa.ToXmlString(true);
                        }
                    }
                }
                else
                {
                    // keyXml is not touched here, so it keeps whatever text an earlier load set;
                    // it is still empty if nothing was loaded.
                    RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider();
                    keyBytes = new byte[32];
                    generator.GetBytes(keyBytes);
                    rsa = new RSACryptoServiceProvider();
                    usesBinaryFormat = false;
                }
            }

            /// <summary>
            /// Writes "base64key|keyXml" in the same one-line layout that LoadKey
            /// reads; errors reach the caller.
            /// </summary>
            internal void SaveKey(string path)
            {
                StreamWriter writer = new StreamWriter(path);
                try
                {
                    writer.Write(Convert.ToBase64String(keyBytes) + "|" + keyXml);
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }
            }

            public override string ToString()
            {
                // Gives the same text SaveKey writes, including any private parameters held in
                // keyXml.
                return Convert.ToBase64String(keyBytes) + "|" + keyXml;
            }

            public string ExportKeyString()
            {
                try
                {
                    // Only public parameters are exported. If this throws, the result is the bare
                    // base64 key with no '|'.
                    return Convert.ToBase64String(keyBytes) + "|" + Rsa().ToXmlString(false);
                }
                catch
                {
                    return Convert.ToBase64String(keyBytes);
                }
            }

            public byte[] KeyBytes()
            {
                // Returns the stored array itself, so changes made by the caller change the key in
                // use.
                return keyBytes;
            }

            public void SetKeyBytes(byte[] value)
            {
                keyBytes = value;
            }

            public bool UsesBinaryFormat()
            {
                return usesBinaryFormat;
            }

            public void SetUsesBinaryFormat(bool value)
            {
                usesBinaryFormat = value;
            }

            /// <summary>
            /// The result is sized to the file's length. Any exception from opening or reading
            /// gives an empty array instead of reaching the caller.
            /// </summary>
            private static byte[] ReadAllBytes(string path)
            {
                try
                {
                    byte[] data = null;
                    FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    try
                    {
                        data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                    }
                    finally
                    {
                        stream.Dispose();
                    }
                    return data;
                }
                catch
                {
                    return new byte[] { };
                }
            }

            /// <summary>
            /// Starts with an empty key and empty XML. Every exception in the try, including the
            /// one thrown for a null verifier, is caught here, so a null verifier leaves rsa unset
            /// until Rsa() creates one.
            /// </summary>
            public ByteEncoder(RSACryptoServiceProvider verifier)
            {
                keyBytes = new byte[0];
                keyXml = "";
                try
                {
                    if (verifier == null)
                    {
                        throw new ArgumentNullException(nameof(verifier));
                    }
                    SetRsa(verifier);
                    usesBinaryFormat = false;
                }
                catch
                {
                }
            }

            /// <summary>
            /// An exception while creating the provider is swallowed, and the current value,
            /// possibly null, is returned.
            /// </summary>
            public RSACryptoServiceProvider Rsa()
            {
                try
                {
                    if (rsa == null)
                    {
                        rsa = new RSACryptoServiceProvider();
                    }
                }
                catch
                {
                }
                return rsa;
            }

            public void SetRsa(RSACryptoServiceProvider value)
            {
                rsa = value;
            }

            /// <summary>
            /// Any exception from VerifyIntegrity is turned into false rather than reaching the
            /// caller.
            /// </summary>
            internal static bool VerifyHash(RSACryptoServiceProvider verifier, byte[] data, byte[] signature)
            {
                try
                {
                    return VerifyIntegrity(verifier, data, signature);
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
