/*
 * Decrypts byte buffers with a symmetric cipher in CBC mode, builds a hardware report from system
 * management queries, and hashes text with SHA-256. Each cipher method turns a stored text field
 * into IV bytes by casting each character to a byte, and EncryptToStream builds its key bytes the
 * same way. Each then pushes the whole input through a CryptoStream decryptor into a fresh
 * MemoryStream. The algorithm object comes from StringTable.LicenseValidator.CreateAesProvider or
 * from ResolveDefault. BuildHardwareReport uses none of the cipher fields; it only fills a
 * Document and serializes it.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using System.IO;
using Licensing.Verification;
namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] DecryptStreamWithKey(MemoryStream input, byte[] key, bool useSalt)
        {
            // The switch only overrides the default, so useSalt true selects secondaryIv and false
            // keeps primaryIv.
            string ivText = primaryIv;
            switch(useSalt) {
                case true:
                    ivText = secondaryIv;
                    break;
                default:
                    break;
            }
            // Each char becomes one byte through a narrowing cast that keeps the low 8 bits, so
            // U+00E9 gives 0xE9 and U+0141 gives 0x41. The IV is as long as the string, so the
            // field must hold exactly one cipher block of characters or CreateDecryptor rejects
            // the IV.
            byte[] iv = new byte[ivText.Length];
            for(int i = 0; i < ivText.Length; i++)
                iv[i] = (byte)ivText[i];
            SymmetricAlgorithm algorithm = null;
            algorithm = StringTable.LicenseValidator.CreateAesProvider();
            // Only Mode is set here; padding and block size stay whatever the returned algorithm
            // object already carries.
            algorithm.Mode = CipherMode.CBC;
            byte[] keyBytes = key;
            byte[] data;
            byte[] result;
            using(MemoryStream output = new MemoryStream()) {
                // The caller's key is used unchanged, so its length must be a key size the
                // algorithm accepts.
                ICryptoTransform transform = algorithm.CreateDecryptor(keyBytes, iv);
                using(CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write)) {
                    // ToArray copies the stream's whole contents regardless of Position, so an
                    // input already read to its end is still decrypted in full.
                    data = input.ToArray();
                    crypto.Write(data, 0, data.Length);
                    // FlushFinalBlock processes the last buffered block, and output is read only
                    // after it so that the final block's plaintext is included.
                    crypto.FlushFinalBlock();
                    result = output.ToArray();
                }
            }
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] DecryptBytes(byte[] input, byte[] key)
        {
            // Always uses primaryIv, like the false branch of DecryptStreamWithKey; it differs in
            // taking a plain byte array and in getting its algorithm from ResolveDefault.
            string ivText = primaryIv;
            byte[] iv = new byte[ivText.Length];
            for(int i = 0; i < ivText.Length; i++)
                iv[i] = (byte)ivText[i];
            SymmetricAlgorithm algorithm = null;
            // ResolveDefault's result is cast directly, so anything that is not a
            // SymmetricAlgorithm throws InvalidCastException here.
            algorithm = (SymmetricAlgorithm)ResolveDefault();
            algorithm.Mode = CipherMode.CBC;
            ICryptoTransform transform = algorithm.CreateDecryptor(key, iv);
            byte[] data = input;
            byte[] result;
            using(MemoryStream output = new MemoryStream()) {
                using(CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write)) {
                    crypto.Write(data, 0, data.Length);
                    crypto.FlushFinalBlock();
                    result = output.ToArray();
                }
            }
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] DecryptStream(System.IO.MemoryStream input, byte[] key)
        {
            // Same steps as DecryptBytes, except that the input is first copied out of the
            // MemoryStream.
            string ivText = primaryIv;
            byte[] iv = new byte[ivText.Length];
            for(int i = 0; i < ivText.Length; i++)
                iv[i] = (byte)ivText[i];
            SymmetricAlgorithm algorithm = null;
            algorithm = (SymmetricAlgorithm)ResolveDefault();
            algorithm.Mode = CipherMode.CBC;
            ICryptoTransform transform = algorithm.CreateDecryptor(key, iv);
            byte[] data = input.ToArray();
            byte[] result;
            using(MemoryStream output = new MemoryStream()) {
                using(CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write)) {
                    crypto.Write(data, 0, data.Length);
                    crypto.FlushFinalBlock();
                    result = output.ToArray();
                }
            }
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MemoryStream EncryptToStream(MemoryStream input, bool useFallback)
        {
            // Any exception is swallowed and the method returns null, including a rejected key or
            // IV size, a failed final block or an unset field, so callers must test for null
            // rather than catch.
            try {
                string keyText;
                // Key and IV are chosen by the same flag, so they always come from the same pair:
                // secondaryKey with secondaryIv, or primaryKey with primaryIv.
                switch(useFallback) {
                    case true:
                        keyText = secondaryKey;
                        break;
                    default:
                        keyText = primaryKey;
                        break;
                }
                // Key bytes use the same low-byte cast as the IV, so a 32-character field gives a
                // 32-byte key.
                byte[] key = new byte[keyText.Length];
                for(int i = 0; i < keyText.Length; i++)
                    key[i] = (byte)keyText[i];
                SymmetricAlgorithm algorithm = null;
                algorithm = StringTable.LicenseValidator.CreateAesProvider();
                algorithm.Mode = CipherMode.CBC;
                string ivText;
                switch(useFallback) {
                    case true:
                        ivText = secondaryIv;
                        break;
                    default:
                        ivText = primaryIv;
                        break;
                }
                byte[] iv = new byte[ivText.Length];
                for(int j = 0; j < ivText.Length; j++)
                    iv[j] = (byte)ivText[j];
                // The transform built here is a decryptor, so the returned stream holds the
                // decrypted form of the input.
                ICryptoTransform transform = algorithm.CreateDecryptor(key, iv);
                // The output is not wrapped in a using because it is handed back to the caller.
                MemoryStream output = new MemoryStream();
                using(CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write)) {
                    byte[] data = input.ToArray();
                    crypto.Write(data, 0, data.Length);
                    crypto.FlushFinalBlock();
                }
                return output;
            } catch(Exception) {
            }
            return null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] BuildHardwareReport()
        {
            // One document collects nodes from three management classes, whose names are read from
            // the string table.
            Document document = new Document();
            // Each block opens a management class, enumerates all of its instances and appends one
            // node per instance. A class with no instances adds nothing to the document.
            using(ManagementClass managementClass = new ManagementClass(StringTable.LicenseValidator.DecryptString(740))) {
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach(ManagementObject instance in instances) {
                    ReportNode node = new ReportNode(StringTable.LicenseValidator.DecryptString(764));
                    // A null property value becomes an empty string, so ToString is never called
                    // on null. Every entry passes an empty fourth argument to AddEntry.
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(776), 
                        instance[StringTable.LicenseValidator.DecryptString(776)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(776)].ToString(), "");
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(804), 
                        instance[StringTable.LicenseValidator.DecryptString(804)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(804)].ToString(), "");
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(822), 
                        instance[StringTable.LicenseValidator.DecryptString(822)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(822)].ToString(), "");
                    // Each node is appended as soon as it is built, so nodes appear in the order
                    // the queries enumerate them: first-class instances, then second, then third.
                    AddItem(GetSections(document), node);
                }
            }
            using(ManagementClass managementClass = new ManagementClass(StringTable.LicenseValidator.DecryptString(860))) {
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach(ManagementObject instance in instances) {
                    ReportNode node = new ReportNode(StringTable.LicenseValidator.DecryptString(894));
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(776), 
                        instance[StringTable.LicenseValidator.DecryptString(776)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(776)].ToString(), "");
                    AddItem(GetSections(document), node);
                }
            }
            using(ManagementClass managementClass = new ManagementClass(StringTable.LicenseValidator.DecryptString(908))) {
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach(ManagementObject instance in instances) {
                    ReportNode node = new ReportNode(StringTable.LicenseValidator.DecryptString(942));
                    // The property keyed by entry 776 is read in all three classes, so every node
                    // in the report carries that entry.
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(776), 
                        instance[StringTable.LicenseValidator.DecryptString(776)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(776)].ToString(), "");
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(28), 
                        instance[StringTable.LicenseValidator.DecryptString(28)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(28)].ToString(), "");
                    AddEntry(node, StringTable.LicenseValidator.DecryptString(964), 
                        instance[StringTable.LicenseValidator.DecryptString(964)] == null ? "" :
                        instance[StringTable.LicenseValidator.DecryptString(964)].ToString(), "");
                    AddItem(GetSections(document), node);
                }
            }
            // The document is serialized through a StreamWriter into memory, and the bytes are
            // copied out before the writer is disposed.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            using(StreamWriter writer = new StreamWriter(stream)) {
                WriteTo(document, writer);
                return stream.ToArray();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ComputeHash2(string text)
        {
            // The bytes hashed depend on the encoding object that GetUnicodeEncoding returns; the
            // cast throws if that object is not an Encoding.
            byte[] data = ((Encoding)GetUnicodeEncoding()).GetBytes(text);
            byte[] hash = null;
            HashAlgorithm algorithm = null;
            try {
                // If constructing the CryptoServiceProvider throws, SHA256.Create is used instead.
                // Both yield the same 32-byte SHA-256 digest for the same input.
                algorithm = new SHA256CryptoServiceProvider();
            } catch(Exception) {
                algorithm = SHA256.Create();
            }
            hash = algorithm.ComputeHash(data);
            // The 32-byte digest is passed to EncryptToHex, and its string result is returned.
            return EncryptToHex(hash);
        }
    }
}
