/*
 * Encrypts and decrypts files, strings and byte buffers with a CBC block cipher, using key and IV
 * strings that the constructor loads into two pairs, primary and secondary, chosen per call by a
 * bool flag. The file helpers read a whole file into memory, wrap it in a MemoryStream and hand it
 * to EncryptStreamToBytes or DecryptStreamToBytes, so data always passes through a stream-to-bytes
 * step before the cipher sees it. Other overloads take the key, or both key and IV, as raw bytes
 * from the caller. The encrypt paths catch errors, show a message box and return a one-byte array,
 * while DecryptStreamToBytes lets exceptions reach the caller.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Licensing.Verification;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {

        /// <summary>
        /// Key and IV strings are turned into cipher bytes one character per byte, so each
        /// character must be at or below 255, and the string length is the byte length: a
        /// 16-character key gives a 16-byte (128-bit) key.
        /// </summary>
        private string primaryKey = "";

        private string secondaryKey = "";

        /// <summary>
        /// The IV string length must match the cipher's block size, which is 16 characters for a
        /// 16-byte block; a wrong length makes CreateEncryptor or CreateDecryptor throw.
        /// </summary>
        private string primaryIv = "";

        private string secondaryIv = "";

        /// <summary>
        /// These cache fields are static, so every IniFile instance shares one copy of each value
        /// together with its Loaded flag.
        /// </summary>
        private static string cachedDeviceId;

        private static bool cachedDeviceIdLoaded;

        private static string cachedSerialNumber;

        private static bool cachedSerialNumberLoaded;

        private static string cachedDeviceIdentifier;

        private static bool cachedDeviceIdentifierLoaded;

        private static string cachedDiskSerialNumber;

        private static bool cachedDiskSerialNumberLoaded;

        private static string cachedSecondaryIdentifier;

        private static bool cachedSecondaryIdentifierLoaded;

        private static string cachedFirstPropertyValue;

        private static bool cachedFirstPropertyValueLoaded;

        private static string cachedClassPropertyValue;

        private static bool cachedClassPropertyValueLoaded;

        private static string cachedTrimmedPropertyValue;

        private static bool cachedTrimmedPropertyValueLoaded;

        private static string cachedIdentity;

        private static bool cachedIdentityLoaded;

        private static string cachedCompositeValue;

        private static bool cachedCompositeValueLoaded;

        private static string cachedJoinedInfoParts;

        private static bool cachedJoinedInfoPartsLoaded;

        private static string cachedQueriedFirstProperty;

        private static bool cachedQueriedFirstPropertyLoaded;

        private static string cachedFoundPropertyValue;

        private static bool cachedFoundPropertyValueLoaded;

        private static string cachedPropertyFallback;

        private static bool cachedPropertyFallbackLoaded;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void LoadKeyMaterial()
        {
            // The resolved string is extended only when its length is exactly 12; any other length
            // leaves it unchanged.
            string value = (string)ResolveObject(436);
            if (GetStringLength(value) == 12)
            {
                value = (string)ConcatStrings(value, ResolveObject(488));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IniFile()
        {
            // Both key pairs are set here, so any encrypt or decrypt call made through an instance
            // uses these strings unless the overload takes key bytes from the caller.
            primaryKey = (string)ResolveObject(494);
            primaryIv = LicenseValidator.DecryptString(562);
            secondaryKey = (string)ResolveObject(598);
            secondaryIv = (string)ResolveObject(666);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptFileBytes(string path, bool useSecondaryKey)
        {
            // The whole file is read into one array sized from the stream length, so memory use
            // grows with file size.
            FileStream inputFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] fileData = new byte[GetStreamLength(inputFile)];
            ReadStream(inputFile, fileData, 0, fileData.Length);
            MemoryStream buffer = new MemoryStream();
            buffer.Write(fileData, 0, fileData.Length);
            // The input file is closed before encryption starts, so it is released even when
            // EncryptStreamToBytes reports an error and returns its one-byte result.
            inputFile.Close();
            return EncryptStreamToBytes(buffer, useSecondaryKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EncryptStringToFile(string text, string path)
        {
            // The text is encoded with the Unicode encoding object, so DecryptFileToString must
            // decode with the same encoding to get the original string back.
            byte[] textBytes = ((Encoding)GetUnicodeEncoding()).GetBytes(text);
            MemoryStream buffer = new MemoryStream();
            buffer.Write(textBytes, 0, textBytes.Length);
            // Always encrypts with the secondary pair; DecryptFileToString also passes true, so
            // the two methods round-trip with each other.
            byte[] encrypted = EncryptStreamToBytes(buffer, true);
            // The parent directory of the full path is created first, so a path into folders that
            // do not exist yet can still be written.
            CreateDirectory(GetDirectoryName(Path.GetFullPath(path)));
            // FileMode.Create replaces any existing file, so the output holds only the new
            // ciphertext.
            FileStream outFile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            try
            {
                outFile.Write(encrypted, 0, encrypted.Length);
            }
            finally
            {
                outFile.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DecryptFileToString(string path)
        {
            FileStream inputFile = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] fileData = new byte[GetStreamLength(inputFile)];
            ReadStream(inputFile, fileData, 0, fileData.Length);
            inputFile.Close();
            MemoryStream buffer = new MemoryStream();
            WriteStream(buffer, fileData, 0, fileData.Length);
            // Decryption uses the secondary pair, matching EncryptStringToFile; a file written
            // with the primary pair would fail padding checks or decode to wrong text.
            byte[] decrypted = DecryptStreamToBytes(buffer, true);
            return (string)GetEncodedString(GetUnicodeEncoding(), decrypted, 0, decrypted.Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptFileBytes(string path, byte[] key)
        {
            FileStream inputFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] fileData = new byte[GetStreamLength(inputFile)];
            ReadStream(inputFile, fileData, 0, fileData.Length);
            CloseStream(inputFile);
            // The raw file bytes go straight to DecryptBytes with the caller's key, with no
            // MemoryStream step in between.
            return DecryptBytes(fileData, key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptStreamToBytes(MemoryStream data, bool useSecondaryKey)
        {
            // step stays 0 along every path shown, so the error message always reports 0.
            int step = 0;
            try
            {
                string key = primaryKey;
                string iv = primaryIv;
                if (useSecondaryKey)
                {
                    key = secondaryKey;
                    iv = secondaryIv;
                }
                // For example, a 32-character key becomes a 32-byte key, which a 256-bit AES key
                // needs; a key of any length the algorithm rejects throws and ends in the catch
                // below.
                byte[] keyBytes = new byte[GetStringLength(key)];
                for (int i = 0; i < key.Length; i++)
                {
                    keyBytes[i] = ConvertCharToByte(key[i]);
                }
                byte[] ivBytes = new byte[GetStringLength(iv)];
                for (int i = 0; i < GetStringLength(iv); i++)
                {
                    ivBytes[i] = Convert.ToByte(iv[i]);
                }
                SymmetricAlgorithm algorithm = LicenseValidator.CreateAesProvider();
                // Only the mode is set, so padding stays at the provider's default; with a 16-byte
                // block and PKCS7 padding a 20-byte input encrypts to 32 bytes.
                SetCipherMode(algorithm, CipherMode.CBC);
                ICryptoTransform transform = algorithm.CreateEncryptor(keyBytes, ivBytes);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                byte[] plain = data.ToArray();
                WriteStream(cryptoStream, plain, 0, plain.Length);
                // The flush has to run before output is read, or the last, padded block would be
                // missing from the result.
                FlushCryptoStream(cryptoStream);
                byte[] result = (byte[])ToByteArray(output);
                CloseStream(output);
                cryptoStream.Close();
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show((string)ConcatFourStrings(ResolveObject(702), step.ToString(), LicenseValidator.DecryptString(320), ex.ToString()));
                }
                catch
                {
                }
                // Any failure, such as a character above 255 in the key or a wrong key size,
                // returns a one-element array instead of throwing, so callers see a 1-byte result
                // rather than an exception.
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptBytesWithKey(byte[] data, byte[] iv, byte[] key)
        {
            int step = 0;
            try
            {
                // Caller-supplied IV and key bytes are used as they are, with no per-character
                // conversion, so their lengths must already fit the algorithm.
                byte[] ivBytes = iv;
                byte[] keyBytes = key;
                // The algorithm comes from ResolveDefault here, not from the provider used in
                // EncryptStreamToBytes, so both must be the same cipher for data to move between
                // these methods.
                SymmetricAlgorithm algorithm = (SymmetricAlgorithm)ResolveDefault();
                SetCipherMode(algorithm, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateDecryptor(algorithm, keyBytes, ivBytes);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                byte[] input = data;
                WriteStream(cryptoStream, input, 0, input.Length);
                FlushCryptoStream(cryptoStream);
                byte[] result = (byte[])ToByteArray(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show((string)ConcatFourStrings(ResolveObject(702), step.ToString(), ResolveObject(320), ex.ToString()));
                }
                catch
                {
                }
                // On failure this returns a one-byte array, so a caller cannot tell it apart from
                // a real one-byte plaintext by length alone.
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptBytes(byte[] data, bool useSecondaryKey)
        {
            int step = 0;
            try
            {
                string key = primaryKey;
                string iv = primaryIv;
                if (useSecondaryKey)
                {
                    key = secondaryKey;
                    iv = secondaryIv;
                }
                // Unlike EncryptStreamToBytes, this overload encrypts a byte array directly,
                // without going through a MemoryStream.
                byte[] keyBytes = new byte[key.Length];
                for (int i = 0; i < GetStringLength(key); i++)
                {
                    keyBytes[i] = Convert.ToByte(key[i]);
                }
                byte[] ivBytes = new byte[GetStringLength(iv)];
                for (int i = 0; i < GetStringLength(iv); i++)
                {
                    ivBytes[i] = Convert.ToByte(GetCharAt(iv, i));
                }
                SymmetricAlgorithm algorithm = (SymmetricAlgorithm)ResolveDefault();
                SetCipherMode(algorithm, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateEncryptor(algorithm, keyBytes, ivBytes);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                byte[] input = data;
                WriteStream(cryptoStream, input, 0, input.Length);
                FlushCryptoStream(cryptoStream);
                byte[] result = (byte[])ToByteArray(output);
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    ShowMessage(ConcatFourStrings(LicenseValidator.DecryptString(702), step.ToString(), ResolveObject(320), ex.ToString()));
                }
                catch
                {
                }
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] EncryptStreamWithKey(MemoryStream data, byte[] key, bool useSecondaryKey)
        {
            int step = 0;
            try
            {
                // Only the IV comes from the stored strings; the flag picks the primary or
                // secondary IV, while the key is the caller's byte array.
                string iv = primaryIv;
                if (useSecondaryKey)
                {
                    iv = secondaryIv;
                }
                byte[] keyBytes = key;
                byte[] ivBytes = new byte[GetStringLength(iv)];
                for (int i = 0; i < iv.Length; i++)
                {
                    ivBytes[i] = ConvertCharToByte(GetCharAt(iv, i));
                }
                SymmetricAlgorithm algorithm = (SymmetricAlgorithm)ResolveDefault();
                SetCipherMode(algorithm, CipherMode.CBC);
                ICryptoTransform transform = (ICryptoTransform)CreateEncryptor(algorithm, keyBytes, ivBytes);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                // ToArray copies the whole stream contents no matter where its position stands, so
                // a stream the caller has just written to can be passed in without rewinding.
                byte[] plain = data.ToArray();
                cryptoStream.Write(plain, 0, plain.Length);
                FlushCryptoStream(cryptoStream);
                byte[] result = output.ToArray();
                CloseStream(output);
                CloseStream(cryptoStream);
                return result;
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(string.Concat((string)ResolveObject(702), step.ToString(), (string)ResolveObject(320), ex.ToString()));
                }
                catch
                {
                }
                return new byte[1];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptFileToBytes(string path, bool useSecondaryKey)
        {
            // Reads the whole ciphertext file and decrypts it with the pair chosen by the flag,
            // which must match the one used when the file was encrypted.
            FileStream inputFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] fileData = new byte[GetStreamLength(inputFile)];
            ReadStream(inputFile, fileData, 0, fileData.Length);
            MemoryStream buffer = new MemoryStream();
            WriteStream(buffer, fileData, 0, fileData.Length);
            // The input file is closed before decryption, but an exception from
            // DecryptStreamToBytes still reaches the caller, since this path has no catch.
            CloseStream(inputFile);
            return DecryptStreamToBytes(buffer, useSecondaryKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] DecryptStreamToBytes(MemoryStream data, bool useSecondaryKey)
        {
            string key = primaryKey;
            string iv = primaryIv;
            if (useSecondaryKey)
            {
                key = secondaryKey;
                iv = secondaryIv;
            }
            byte[] keyBytes = new byte[GetStringLength(key)];
            for (int i = 0; i < GetStringLength(key); i++)
            {
                keyBytes[i] = ConvertCharToByte(key[i]);
            }
            byte[] ivBytes = new byte[GetStringLength(iv)];
            for (int i = 0; i < iv.Length; i++)
            {
                ivBytes[i] = Convert.ToByte(GetCharAt(iv, i));
            }
            SymmetricAlgorithm algorithm = (SymmetricAlgorithm)ResolveDefault();
            SetCipherMode(algorithm, CipherMode.CBC);
            ICryptoTransform transform = (ICryptoTransform)CreateDecryptor(algorithm, keyBytes, ivBytes);
            MemoryStream output = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write);
            byte[] encrypted = (byte[])ToByteArray(data);
            cryptoStream.Write(encrypted, 0, encrypted.Length);
            // The flush processes the final block and removes padding, so the plaintext in output
            // is complete only after this call.
            FlushCryptoStream(cryptoStream);
            byte[] result = (byte[])ToByteArray(output);
            CloseStream(output);
            cryptoStream.Close();
            return result;
        }
    }
}
