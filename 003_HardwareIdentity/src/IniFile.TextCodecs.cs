/*
 * Gathers a few OS, GPU and memory properties through WMI into a report document, and converts
 * bytes, text and dates to and from encrypted hex or Base64 text. Each codec method copies its
 * input into a fresh MemoryStream, rewinds it, and passes it with a new IniFile instance to an
 * encrypt or decrypt helper, then turns the result into a string. EncodeDate packs a date into
 * four bytes before encrypting them. DecodeDate reads its input as three-digit decimal groups,
 * decrypts them with the built-in key and rebuilds the date from the first four bytes. Class,
 * property and format names are looked up from the string table by index.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Management;
using Licensing.Verification;

namespace HardwareIdentity {
    internal sealed partial class IniFile {
        /// <summary>
        /// Builds a report with up to three nodes (OS, GPU, memory), each filled from the first
        /// instance of a WMI class; a section whose query throws or returns no instances adds no
        /// node, so callers cannot assume all three nodes are present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IniFile.Document CollectSystemInfo() {
            IniFile.Document request = new IniFile.Document();

            // OS info.
            ManagementObjectCollection mboS = null;
            // Every exception is swallowed here, so a WMI failure only drops this section and the
            // GPU and memory queries still run.
            try {
                ManagementClass mc = new ManagementClass((string)ResolveObject(740));
                mboS = mc.GetInstances();

                // The break at the end of the loop means only the first instance is read, even on
                // machines with several.
                foreach (ManagementObject mo in mboS) {
                    var dictOS = new IniFile.ReportNode(StringTable.LicenseValidator.DecryptString(764));
                    // A null property value is stored as an empty string, so each node always
                    // carries all of its keys whatever WMI returns.
                    if (mo.Properties[StringTable.LicenseValidator.DecryptString(776)].Value != null)
                        dictOS.AddEntry((string)ResolveObject(776), mo.Properties[(string)ResolveObject(776)].Value.ToString(), "");
                    else
                        dictOS.AddEntry((string)ResolveObject(776), "", "");

                    if (mo.Properties[(string)ResolveObject(804)].Value != null)
                        dictOS.AddEntry((string)ResolveObject(804), mo.Properties[(string)ResolveObject(804)].Value.ToString(), "");
                    else
                        dictOS.AddEntry((string)ResolveObject(804), "", "");

                    if (mo.Properties[StringTable.LicenseValidator.DecryptString(822)].Value != null)
                        dictOS.AddEntry((string)ResolveObject(822), mo.Properties[StringTable.LicenseValidator.DecryptString(822)].Value.ToString(), "");
                    else
                        dictOS.AddEntry((string)ResolveObject(822), "", "");

                    // The node is added only after all its entries are filled, so a throw partway
                    // through leaves no half-built OS node in the report.
                    request.GetBuffer().Add(dictOS);

                    break;
                }
            } catch (Exception ex) { };

            // gpu info
            ManagementClass gpu = null;
            // This try swallows exceptions too; the mboS variable from the OS section is reused
            // for the new result.
            try {
                gpu = new ManagementClass((string)ResolveObject(860));
                mboS = gpu.GetInstances();
                // Only the first GPU instance is recorded, because of the break below.
                foreach (ManagementObject mo in mboS) {
                    var dictGpu = new IniFile.ReportNode(StringTable.LicenseValidator.DecryptString(894));
                    if (mo.Properties[StringTable.LicenseValidator.DecryptString(776)].Value != null)
                        dictGpu.AddEntry((string)ResolveObject(776), mo.Properties[(string)ResolveObject(776)].Value.ToString(), "");
                    else
                        dictGpu.AddEntry(StringTable.LicenseValidator.DecryptString(776), "", "");

                    request.GetBuffer().Add(dictGpu);

                    break;
                }
            } catch (Exception ex) { };

            // memory info
            ManagementClass mem = null;
            // This section also swallows exceptions, so a failed memory query returns the report
            // with no memory node.
            try {
                mem = new ManagementClass(StringTable.LicenseValidator.DecryptString(908));
                mboS = mem.GetInstances();
                // One node takes three properties from the first memory instance, each written as
                // an empty string when null.
                foreach (ManagementObject mo in mboS) {
                    var dictMem = new IniFile.ReportNode(StringTable.LicenseValidator.DecryptString(942));
                    if (mo.Properties[(string)ResolveObject(776)].Value != null)
                        dictMem.AddEntry((string)ResolveObject(776), mo.Properties[(string)ResolveObject(776)].Value.ToString(), "");
                    else
                        dictMem.AddEntry(StringTable.LicenseValidator.DecryptString(776), "", "");

                    if (mo.Properties[(string)ResolveObject(28)].Value != null)
                        dictMem.AddEntry((string)ResolveObject(28), mo.Properties[(string)ResolveObject(28)].Value.ToString(), "");
                    else
                        dictMem.AddEntry((string)ResolveObject(28), "", "");

                    if (mo.Properties[(string)ResolveObject(964)].Value != null)
                        dictMem.AddEntry((string)ResolveObject(964), mo.Properties[(string)ResolveObject(964)].Value.ToString(), "");
                    else
                        dictMem.AddEntry(StringTable.LicenseValidator.DecryptString(964), "", "");

                    request.GetBuffer().Add(dictMem);

                    break;
                }
            } catch (Exception ex) { };

            // The document holds whichever sections succeeded, in OS, GPU, memory order.
            return request;
        }

        /// <summary>
        /// Encodes the bytes from BuildHardwareReport by formatting each byte with the same table
        /// format as BytesToHex and appending the pieces in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToHexString() {
            byte[] report = BuildHardwareReport();
            string hex = "";
            for (int i = 0; i < report.Length; i++)
                hex += report[i].ToString((string)ResolveObject(1632));
            return hex;
        }

        /// <summary>
        /// The year is formatted as text and split into its first two and next two characters; for
        /// example, if the formatted year is "2024", bytes 0 and 1 become 20 and 24, followed by
        /// month and day.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncodeDate(DateTime dateTime) {
            var bytes = new byte[4];
            bytes[0] = Convert.ToByte(dateTime.Year.ToString(StringTable.LicenseValidator.DecryptString(1640)).Substring(0, 2));
            bytes[1] = Convert.ToByte(dateTime.Year.ToString((string)ResolveObject(1640)).Substring(2, 2));
            bytes[2] = ConvertIntToByte(dateTime.Month);
            bytes[3] = ConvertIntToByte(dateTime.Day);

            return EncryptToHex(bytes);
        }

        /// <summary>
        /// Convert.ToByte on each three-character group throws for non-digits or values above 255,
        /// and characters beyond the last full group are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime DecodeDate(string base16Str) {

            var bytes = new byte[base16Str.Length / 3];
            for (int i = 0; i < base16Str.Length / 3; i++) {
                bytes[i] = Convert.ToByte(base16Str.Substring(i * 3, 3));
            }

            var memoryStream = new MemoryStream();

            memoryStream.Write(bytes, 0, bytes.Length);

            // Rewinding is needed because Write leaves the position at the end, where the decrypt
            // helper would read nothing.
            memoryStream.Position = 0;

            var decoder = new IniFile();

            bytes = (byte[])DecryptWithBuiltInKey(decoder, memoryStream, true);

            // The decrypted data needs at least four bytes; bytes 0 and 1 are formatted and joined
            // to form the year, and an invalid month or day makes the DateTime constructor throw.
            return new DateTime(Convert.ToInt32(bytes[0].ToString((string)ResolveObject(1648)) + bytes[1].ToString((string)ResolveObject(1648))), bytes[2], bytes[3]);
        }

        /// <summary>
        /// Returns an empty string for an empty array, and each byte uses the same table format as
        /// ToHexString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BytesToHex(byte[] bytes) {
            string hex = "";

            for (int i = 0; i < bytes.Length; i++) {
                hex += bytes[i].ToString(StringTable.LicenseValidator.DecryptString(1632));
            }

            return hex;
        }

        /// <summary>
        /// The stream is rewound so that encryption starts at the first input byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptToHex(byte[] inputBytes) {
            var memoryStream = new MemoryStream();

            memoryStream.Write(inputBytes, 0, inputBytes.Length);

            memoryStream.Position = 0;

            var decoder = new IniFile();

            return (string)ResolveBytesToHex(EncryptWithBuiltInKey(decoder, memoryStream, true));
        }

        /// <summary>
        /// Each character becomes one byte through ConvertCharToByte, so the byte count equals the
        /// string length before encryption with the given key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptString(string text, byte[] key) {

            var bytes = new byte[text.Length];

            for (int i = 0; i < text.Length; i++) {
                bytes[i] = ConvertCharToByte(text[i]);
            }

            var memoryStream = new MemoryStream();

            memoryStream.Write(bytes, 0, bytes.Length);

            memoryStream.Position = 0;

            var encoder = new IniFile();

            var encrypted = (byte[])EncryptWithKey(encoder, memoryStream, key, true);

            // The encrypted bytes go to Base64 and then through ResolveConvertedText before being
            // returned.
            return (string)ResolveConvertedText(ToBase64String(encrypted));
        }

        /// <summary>
        /// Convert.ToByte on a char throws OverflowException for any character above 255, so the
        /// input must be single-byte text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptString(string text, byte[] key) {
            var bytes = new byte[text.Length];

            for (int i = 0; i < text.Length; i++) {
                bytes[i] = Convert.ToByte(text[i]);
            }

            var memoryStream = new MemoryStream();

            memoryStream.Write(bytes, 0, bytes.Length);

            memoryStream.Position = 0;

            var encoder = new IniFile();

            // The bytes are passed with the key to EncryptStreamWithKey on the new instance, and
            // that result is Base64-encoded.
            var result = encoder.EncryptStreamWithKey(memoryStream, key, true);

            return (string)ToBase64String(result);
        }

        /// <summary>
        /// Reverses a Base64 payload: it is decoded, decrypted with the key, and each output byte
        /// is mapped to the char with the same code, from 0 to 255.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptFromBase64(string text, byte[] key) {
            var inputBytes = (byte[])FromBase64String(text);

            var memoryStream = new MemoryStream();

            memoryStream.Write(inputBytes, 0, inputBytes.Length);

            memoryStream.Position = 0;

            var decoder = new IniFile();

            var decrypted = (byte[])DecryptWithKey(decoder, memoryStream, key, true);

            var baseStr = "";
            for (int i = 0; i < decrypted.Length; i++) {
                baseStr += (char)decrypted[i];
            }

            return baseStr;
        }

        /// <summary>
        /// Each character must have a code of 255 or below to fit in a byte; the resulting buffer,
        /// one byte per character, goes to ResolveEncryptedHex.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HexStringToBytes(string text) {
            var buffer = new byte[text.Length];

            for (int i = 0; i < text.Length; i++) {
                buffer[i] = Convert.ToByte(text[i]);
            }

            return (string)ResolveEncryptedHex(buffer);
        }
    }
}
