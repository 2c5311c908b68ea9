using System;
using System.Collections;
using System.Drawing;
using Bootstrap;
using Licensing.Verification;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RunStartup() { Bootstrapper.DoNothing(); }

        internal partial class ColorCodec
        {
            internal static string CachedFingerprint;
            internal static bool IsLocked;
            internal static bool IsValidated;
            internal static bool Failed;
            internal static bool Collecting;
            private static string ExpectedPrefix;
            private static string ExpectedMiddle;
            private static ArrayList BlockedSegments;
            private static ArrayList BlockedLastSegments;
            private static bool IsInitialized;

            private ColorCodec()
            {
                Bootstrapper.DoNothing();
            }

            internal static string LoadDefaultText() => (string)ResolveObject(1656);

            internal static string BuildKeyOne(bool includeDiskSerial, bool includeTrimmedProperty, bool includeComposite, bool includeClassProperty)
            {
                string key = (string)BuildOptionsText(includeDiskSerial, includeTrimmedProperty, includeComposite, includeClassProperty);
                byte[] keyBytes = (byte[])ConvertToBytes(key);
                // State is cleared after the source bytes are taken and before hashing, so the
                // hash is not computed over state left from an earlier call.
                Crc32.FeedPolynomial();
                byte[] hash = Crc32.ComputeAsciiHash(key);
                string text = "";
                for (int i = 0; i < hash.Length; i++)
                    text += hash[i].ToString((string)ResolveObject(996));
                for (int i = 0; i < keyBytes.Length; i++)
                    text += keyBytes[i].ToString((string)ResolveObject(996));
                // Only the first 20 digits of the hash text followed by the source-byte text are
                // kept, so the source bytes matter only when the hash text is shorter than 20
                // characters. The Substring calls below need all 20 characters.
                text = (string)SubstringOf(text, 0, 20);
                // Nine parts make five 4-character blocks from the 20-character text, with the
                // resource string 990 placed between each pair of blocks.
                string[] parts = new string[9];
                parts[0] = text.Substring(0, 4);
                parts[1] = (string)ResolveObject(990);
                parts[2] = (string)SubstringOf(text, 4, 4);
                parts[3] = LicenseValidator.DecryptString(990);
                parts[4] = text.Substring(8, 4);
                parts[5] = LicenseValidator.DecryptString(990);
                parts[6] = text.Substring(12, 4);
                parts[7] = LicenseValidator.DecryptString(990);
                parts[8] = text.Substring(16, 4);
                return string.Concat(parts);
            }

            /// <summary>
            /// Same layout as BuildKeyOne, but the source string comes from BuildSummaryText, so the
            /// same flags give a different code.
            /// </summary>
            internal static string BuildKeyTwo(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeDiskSerial)
            {
                string key = (string)BuildSummaryText(includeFirstProperty, includeIdentity, includeJoinedInfoParts, includeDiskSerial);
                byte[] keyBytes = (byte[])ConvertToBytes(key);
                Crc32.FeedPolynomial();
                byte[] hash = Crc32.ComputeAsciiHash(key);
                string text = "";
                for (int i = 0; i < hash.Length; i++)
                    text += hash[i].ToString(LicenseValidator.DecryptString(996));
                for (int i = 0; i < keyBytes.Length; i++)
                    text += keyBytes[i].ToString(LicenseValidator.DecryptString(996));
                text = (string)SubstringOf(text, 0, 20);
                string[] parts = new string[9];
                parts[0] = (string)SubstringOf(text, 0, 4);
                parts[1] = LicenseValidator.DecryptString(990);
                parts[2] = (string)SubstringOf(text, 4, 4);
                parts[3] = (string)ResolveObject(990);
                parts[4] = (string)SubstringOf(text, 8, 4);
                parts[5] = LicenseValidator.DecryptString(990);
                parts[6] = (string)SubstringOf(text, 12, 4);
                parts[7] = (string)ResolveObject(990);
                parts[8] = text.Substring(16, 4);
                return (string)ConcatStringArray(parts);
            }

            /// <summary>
            /// Same layout again, with the source string from BuildDetailText.
            /// </summary>
            internal static string BuildKeyThree(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeDeviceId)
            {
                string key = (string)BuildDetailText(includeFirstProperty, includeIdentity, includeJoinedInfoParts, includeDeviceId);
                byte[] keyBytes = (byte[])ConvertToBytes(key);
                Crc32.FeedPolynomial();
                byte[] hash = Crc32.ComputeAsciiHash(key);
                string text = "";
                for (int i = 0; i < hash.Length; i++)
                    text = (string)ConcatStrings(text, hash[i].ToString((string)ResolveObject(996)));
                for (int i = 0; i < keyBytes.Length; i++)
                    text = (string)ConcatStrings(text, keyBytes[i].ToString((string)ResolveObject(996)));
                text = (string)SubstringOf(text, 0, 20);
                string[] parts = new string[9];
                parts[0] = (string)SubstringOf(text, 0, 4);
                parts[1] = (string)ResolveObject(990);
                parts[2] = text.Substring(4, 4);
                parts[3] = (string)ResolveObject(990);
                parts[4] = text.Substring(8, 4);
                parts[5] = LicenseValidator.DecryptString(990);
                parts[6] = (string)SubstringOf(text, 12, 4);
                parts[7] = (string)ResolveObject(990);
                parts[8] = text.Substring(16, 4);
                return string.Concat(parts);
            }

            internal static string ComposeKeyFromFlags(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeDeviceIdentifier) => (string)ComposeSecondaryKey(includeFirstProperty, includeIdentity, includeJoinedInfoParts, includeDeviceIdentifier);

            internal static string ComposeKeyViaHelper(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeSecondaryIdentifier) => IniFile.ComposeLookupKey(includeFirstProperty, includeIdentity, includeJoinedInfoParts, includeSecondaryIdentifier);

            internal static string ComposeKeyDirect(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeSerialNumber) => (string)BuildCheckDigitText(includeFirstProperty, includeIdentity, includeJoinedInfoParts, includeSerialNumber);

            public static string ColorToHex(Color color)
            {
                byte red = color.R;
                // Each channel is formatted with resource string 1632, and HexToColor reads fixed
                // 3-character fields. Both only round-trip if that format always gives exactly
                // three characters per channel.
                return (string)ConcatThreeStrings(red.ToString((string)ResolveObject(1632)), color.G.ToString((string)ResolveObject(1632)), color.B.ToString((string)ResolveObject(1632)));
            }

            /// <summary>
            /// The input needs at least 9 characters, and each 3-character field must parse into
            /// the 0 to 255 byte range. Otherwise Substring or the byte conversion throws.
            /// </summary>
            public static Color HexToColor(string text) => MakeColor(ParseByte(text.Substring(0, 3)), Convert.ToByte((string)SubstringOf(text, 3, 3)), Convert.ToByte(text.Substring(6, 3)));

            public static void DrawIcon2(Icon icon, Graphics graphics) { DrawIcon(graphics, icon, 0, 0); }

            /// <summary>
            /// Each flag turns on one check against one 4-character block of the normalized key.
            /// With every flag false, any non-null key of 16 or more characters passes.
            /// </summary>
            internal static bool IsValidKey(string e, bool o, bool @as, bool by, bool @do)
            {
                if (e == null)
                    return false;
                // Input is upper-cased, has the 990 string removed and is trimmed, so the same key
                // matches whether or not it is typed with the inserted strings and whatever its
                // letter case.
                string key = (string)TrimText(ReplaceText(ToUpperText(e), ResolveObject(990), ""));
                // Sixteen characters covers the four blocks checked below, so the fifth block is
                // never examined here.
                if (key.Length < 16)
                    return false;
                // This runs before the comparisons because ExpectedPrefix, ExpectedMiddle and both
                // lists are read only after this point.
                RunPendingStep();
                if (o && AreStringsDifferent(SubstringOf(key, 0, 4), ExpectedPrefix))
                    return false;
                // Here the key passes only when its second block is present in BlockedSegments.
                if (@as && !BlockedSegments.Contains(SubstringOf(key, 4, 4)))
                    return false;
                if (by && AreStringsDifferent(SubstringOf(key, 8, 4), ExpectedMiddle))
                    return false;
                // Likewise, the fourth block must be present in BlockedLastSegments.
                if (@do && !ListContains(BlockedLastSegments, SubstringOf(key, 12, 4)))
                    return false;
                return true;
            }
        }
    }
}
