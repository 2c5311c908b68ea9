/*
 * Derives hash digests and machine-identifying strings from text and system properties, and writes
 * a serialized system-information report to a file. The three hash helpers encode text with
 * GetUnicodeEncoding's encoding, and they differ in byte order, fallback hash factory and output
 * form. Four of the Build*Text methods join optional values in a fixed order and put the separator
 * string resolved from index 990 only between values already present. BuildCheckDigitText keeps
 * two formatted bytes per slot instead. Where a slot is switched off, it draws those bytes from
 * the text built so far, so each slot depends on the ones before it.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Licensing.Verification;

namespace HardwareIdentity
{
	internal sealed partial class IniFile
	{
		/// <summary>
		/// Hashes the encoded text with SHA-256 into a 32-byte digest. If constructing the
		/// CSP-backed provider throws, the exception is swallowed and CreateSha256 supplies the
		/// algorithm instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeSha256(string text)
		{
			byte[] bytes = (byte[])GetBytes(GetUnicodeEncoding(), text);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = (HashAlgorithm)CreateSha256();
			}
			return hashAlgorithm.ComputeHash(bytes);
		}

		/// <summary>
		/// Works like ComputeSha256, but the encoded bytes go through ReverseArray before hashing.
		/// Its return value is ignored, so any effect comes from changing the array in place. For
		/// bytes {1,2,3} the digest is then of {3,2,1}, so the two methods give different digests
		/// for the same text unless its bytes read the same both ways.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeSha256Raw(string text)
		{
			byte[] bytes = (byte[])GetBytes(GetUnicodeEncoding(), text);
			ReverseArray(bytes);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = (HashAlgorithm)CreateSha256();
			}
			return (byte[])ComputeHash(hashAlgorithm, bytes);
		}

		/// <summary>
		/// Passes the 32-byte digest to ToBase64String and returns that text. Its fallback is
		/// SHA256.Create rather than CreateSha256.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ComputeSha256Text(string text)
		{
			byte[] bytes = (byte[])GetBytes(GetUnicodeEncoding(), text);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = SHA256.Create();
			}
			byte[] hash = hashAlgorithm.ComputeHash(bytes);
			return (string)ToBase64String(hash);
		}

		/// <summary>
		/// Writes the serialized CollectSystemInfo report to path. The info is gathered before the
		/// file is opened, so a failure there leaves an existing file untouched. FileMode.Create
		/// replaces any existing file, and the finally block closes the stream even when the write
		/// throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveBytesToFile(string path)
		{
			Document document = CollectSystemInfo();
			byte[] report = (byte[])SerializeDocument(document);
			FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
			try
			{
				WriteStream(fileStream, report, 0, report.Length);
			}
			finally
			{
				CloseStream(fileStream);
			}
		}

		/// <summary>
		/// Joins up to four values in the order first property, trimmed property, composite value,
		/// class property. The separator from ResolveObject(990) goes before a value only when text
		/// is already non-empty. With only the second and third flags set, the result is trimmed +
		/// separator + composite; with no flags it is empty. An empty first value leaves text
		/// empty, so the next value gets no leading separator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildFlagString(bool includeFirstProperty, bool includeTrimmedProperty, bool includeComposite, bool includeClassProperty)
		{
			string text = "";
			if (includeFirstProperty)
			{
				text = ReadFirstPropertyValue();
			}
			if (includeTrimmedProperty)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += (string)ResolveTrimmedPropertyValue();
			}
			if (includeComposite)
			{
				if (text.Length > 0)
				{
					text += (string)ResolveObject(990);
				}
				text = (string)ConcatStrings(text, BuildCompositeValue());
			}
			if (includeClassProperty)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text = (string)ConcatStrings(text, ReadClassPropertyValue());
			}
			return text;
		}

		/// <summary>
		/// Follows the same joining rule, with the disk serial number first and
		/// ResolveClassPropertyValue last. Before the last value, the separator comes from
		/// LicenseValidator.DecryptString(990) rather than ResolveObject(990).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildOptionsText(bool includeDiskSerial, bool includeTrimmedProperty, bool includeComposite, bool includeClassProperty)
		{
			string text = "";
			if (includeDiskSerial)
			{
				text = (string)ResolveDiskSerialNumber();
			}
			if (includeTrimmedProperty)
			{
				if (text.Length > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += (string)ResolveTrimmedPropertyValue();
			}
			if (includeComposite)
			{
				if (GetStringLength(text) > 0)
				{
					text += (string)ResolveObject(990);
				}
				text = (string)ConcatStrings(text, BuildCompositeValue());
			}
			if (includeClassProperty)
			{
				if (text.Length > 0)
				{
					text = (string)ConcatStrings(text, LicenseValidator.DecryptString(990));
				}
				text = (string)ConcatStrings(text, ResolveClassPropertyValue());
			}
			return text;
		}

		/// <summary>
		/// Follows the same joining rule over first property, management identity, joined info
		/// parts and disk serial number, in that order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildSummaryText(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeDiskSerial)
		{
			string text = "";
			if (includeFirstProperty)
			{
				text = (string)ResolveFirstPropertyValue();
			}
			if (includeIdentity)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text = (string)ConcatStrings(text, ResolveManagementIdentity());
			}
			if (includeJoinedInfoParts)
			{
				if (GetStringLength(text) > 0)
				{
					text += LicenseValidator.DecryptString(990);
				}
				text += (string)ResolveJoinedInfoParts();
			}
			if (includeDiskSerial)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text = (string)ConcatStrings(text, ResolveDiskSerialNumber());
			}
			return text;
		}

		/// <summary>
		/// Works like BuildSummaryText, but takes its joined parts from JoinInfoParts instead of
		/// ResolveJoinedInfoParts and ends with ReadDeviceId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildDetailText(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeDeviceId)
		{
			string text = "";
			if (includeFirstProperty)
			{
				text = (string)ResolveFirstPropertyValue();
			}
			if (includeIdentity)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, LicenseValidator.DecryptString(990));
				}
				text = (string)ConcatStrings(text, ResolveManagementIdentity());
			}
			if (includeJoinedInfoParts)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += JoinInfoParts();
			}
			if (includeDeviceId)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += ReadDeviceId();
			}
			return text;
		}

		/// <summary>
		/// Builds four slots and a trailer from bytes picked out of ResolveBytesValue's result,
		/// each formatted with the string from ResolveObject(996). An enabled slot takes bytes 3
		/// and 11 of its own value, then a separator. A disabled slot takes a different byte pair
		/// from the text built so far, so later slots change with earlier flags. Every index read,
		/// up to 15, requires the array from ResolveBytesValue to be that long.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildCheckDigitText(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeSerialNumber)
		{
			string text = null;
			byte[] firstPropertyBytes = null;
			byte[] identityBytes = null;
			byte[] unicodeTextBytes = null;
			byte[] joinedInfoBytes = null;
			byte[] encodedTextBytes = null;
			byte[] serialNumberBytes = null;
			byte[] textBytes = null;
			text = "";
			SetUseMachineKeyStore(true);
			if (includeFirstProperty)
			{
				firstPropertyBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), ResolveFirstPropertyValue()));
				text = (string)ConcatStrings(text, firstPropertyBytes[3].ToString((string)ResolveObject(996)));
				text = string.Concat(text, firstPropertyBytes[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			else
			{
				// With the first slot off, text starts as the string from ResolveObject(1004) with
				// no separator after it.
				text = (string)ResolveObject(1004);
			}
			if (includeIdentity)
			{
				identityBytes = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes((string)ResolveManagementIdentity()));
				text = (string)ConcatStrings(text, identityBytes[3].ToString((string)ResolveObject(996)));
				text = string.Concat(text, identityBytes[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			else
			{
				// Takes bytes 15 and 7 of the current text, which here holds only the first slot's
				// output.
				unicodeTextBytes = (byte[])ResolveBytesValue(GetBytes(Encoding.Unicode, text));
				text = (string)ConcatStrings(text, unicodeTextBytes[15].ToString((string)ResolveObject(996)));
				text = (string)ConcatThreeStrings(text, unicodeTextBytes[7].ToString((string)ResolveObject(996)), ResolveObject(990));
			}
			if (includeJoinedInfoParts)
			{
				joinedInfoBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), ResolveJoinedInfoParts()));
				text = (string)ConcatStrings(text, joinedInfoBytes[3].ToString((string)ResolveObject(996)));
				text = string.Concat(text, joinedInfoBytes[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			else
			{
				// Here the format string and separator come from
				// LicenseValidator.DecryptString(996) and (990), and bytes 2 and 14 are taken.
				encodedTextBytes = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes(text));
				text = (string)ConcatStrings(text, encodedTextBytes[2].ToString(LicenseValidator.DecryptString(996)));
				text = string.Concat(text, encodedTextBytes[14].ToString(LicenseValidator.DecryptString(996)), LicenseValidator.DecryptString(990));
			}
			if (includeSerialNumber)
			{
				serialNumberBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), ResolveSerialNumber()));
				text = (string)ConcatStrings(text, serialNumberBytes[3].ToString((string)ResolveObject(996)));
				text = (string)ConcatThreeStrings(text, serialNumberBytes[11].ToString((string)ResolveObject(996)), ResolveObject(990));
			}
			else
			{
				textBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), text));
				text = (string)ConcatStrings(text, textBytes[1].ToString((string)ResolveObject(996)));
				text = string.Concat(text, textBytes[9].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			// The trailer takes bytes 1 and 9 of the whole text, including its last separator, and
			// adds no separator after them.
			byte[] finalBytes = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes(text));
			text = (string)ConcatStrings(text, finalBytes[1].ToString((string)ResolveObject(996)));
			text += finalBytes[9].ToString(LicenseValidator.DecryptString(996));
			return text;
		}
	}
}
