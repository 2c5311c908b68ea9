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

            internal static string BuildKeyOne(bool e, bool o, bool @as, bool by)
            {
                string key = (string)BuildOptionsText(e, o, @as, by);
                byte[] keyBytes = (byte[])ConvertToBytes(key);
                // State is cleared after the source bytes are taken and before hashing, so the
                // hash is not computed over state left from an earlier call.
                Crc32.FeedPolynomial();
                byte[] hash = (byte[])Crc32.ComputeAsciiHash(key);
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
            /// Same layout as BuildKeyOne, but the source string comes from BuildOptions, so the
            /// same flags give a different code.
            /// </summary>
            internal static string BuildKeyTwo(bool e, bool o, bool @as, bool by)
            {
                string key = (string)BuildSummaryText(e, o, @as, by);
                byte[] keyBytes = (byte[])ConvertToBytes(key);
                Crc32.FeedPolynomial();
                byte[] hash = (byte[])Crc32.ComputeAsciiHash(key);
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
            /// Same layout again, with the source string from BuildDescriptor.
            /// </summary>
            internal static string BuildKeyThree(bool e, bool o, bool @as, bool by)
            {
                string key = (string)BuildDetailText(e, o, @as, by);
                byte[] keyBytes = (byte[])ConvertToBytes(key);
                Crc32.FeedPolynomial();
                byte[] hash = (byte[])Crc32.ComputeAsciiHash(key);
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

            internal static string ComposeKeyFromFlags(bool e, bool o, bool @as, bool by) => (string)ComposeSecondaryKey(e, o, @as, by);

            internal static string ComposeKeyViaHelper(bool e, bool o, bool @as, bool by) => IniFile.ComposeLookupKey(e, o, @as, by);

            internal static string ComposeKeyDirect(bool e, bool o, bool @as, bool by) => (string)BuildCheckDigitText(e, o, @as, by);

            public static string ColorToHex(Color e)
            {
                byte o = e.R;
                // Each channel is formatted with resource string 1632, and HexToColor reads fixed
                // 3-character fields. Both only round-trip if that format always gives exactly
                // three characters per channel.
                return (string)ConcatThreeStrings(o.ToString((string)ResolveObject(1632)), e.G.ToString((string)ResolveObject(1632)), e.B.ToString((string)ResolveObject(1632)));
            }

            /// <summary>
            /// The input needs at least 9 characters, and each 3-character field must parse into
            /// the 0 to 255 byte range. Otherwise Substring or the byte conversion throws.
            /// </summary>
            public static Color HexToColor(string e) => MakeColor(ParseByte(e.Substring(0, 3)), Convert.ToByte((string)SubstringOf(e, 3, 3)), Convert.ToByte(e.Substring(6, 3)));

            public static void DrawIcon2(Icon e, Graphics o) { DrawIcon3(o, e, 0, 0); }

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
