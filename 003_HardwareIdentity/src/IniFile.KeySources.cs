using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Licensing.Verification;

namespace HardwareIdentity
{
	internal sealed partial class IniFile
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeSha256(string e)
		{
			// UTF-16 encoding gives a different hash than UTF-8 for the same text, so the stored
			// values must use the same encoding.
			byte[] o = (byte[])GetBytes2(GetUnicodeEncoding(), e);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				// If the provider constructor throws on this machine, the fallback still yields a
				// SHA-256 instance, so callers always get a 32-byte hash.
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = (HashAlgorithm)CreateSha256();
			}
			return hashAlgorithm.ComputeHash(o);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeSha256Raw(string e)
		{
			byte[] array = (byte[])GetBytes2(GetUnicodeEncoding(), e);
			// The bytes are reversed in place before hashing, so this hash differs from
			// ComputeSha256 for the same input.
			ReverseArray(array);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				hashAlgorithm = (HashAlgorithm)CreateSha256();
			}
			return (byte[])ComputeHash3(hashAlgorithm, array);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ComputeSha256Text(string e)
		{
			byte[] array = (byte[])GetBytes2(GetUnicodeEncoding(), e);
			HashAlgorithm hashAlgorithm = null;
			try
			{
				hashAlgorithm = new SHA256CryptoServiceProvider();
			}
			catch
			{
				// The Base64 text of a 32-byte hash is always 44 characters long.
				hashAlgorithm = SHA256.Create();
			}
			byte[] array2 = hashAlgorithm.ComputeHash(array);
			return (string)ToBase64String(array2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveBytesToFile(string e)
		{
			Document document = CollectSystemInfo();
			byte[] array = (byte[])FormatResult(document);
			// FileMode.Create replaces any existing file at this path.
			FileStream fileStream = new FileStream(e, FileMode.Create, FileAccess.ReadWrite);
			try
			{
				WriteStream(fileStream, array, 0, array.Length);
			}
			finally
			{
				CloseStream(fileStream);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildFlagString(bool e, bool o, bool @as, bool by)
		{
			string text = "";
			if (e)
			{
				text = ReadFirstPropertyValue();
			}
			if (o)
			{
				// A separator is added only when text is already non-empty, so the result never
				// starts with one. With only the second flag set, the output is just that value.
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += (string)ResolveLcwValue();
			}
			if (@as)
			{
				if (text.Length > 0)
				{
					text += (string)ResolveObject(990);
				}
				text = (string)ConcatStrings(text, BuildCompositeValue());
			}
			if (by)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text = (string)ConcatStrings(text, ReadClassPropertyValue());
			}
			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildOptionsText(bool e, bool o, bool @as, bool by)
		{
			string text = "";
			if (e)
			{
				text = (string)ResolveY5Value();
			}
			if (o)
			{
				if (text.Length > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += (string)ResolveLcwValue();
			}
			if (@as)
			{
				if (GetStringLength(text) > 0)
				{
					text += (string)ResolveObject(990);
				}
				text = (string)ConcatStrings(text, BuildCompositeValue());
			}
			if (by)
			{
				if (text.Length > 0)
				{
					text = (string)ConcatStrings(text, LicenseValidator.DecryptString(990));
				}
				text = (string)ConcatStrings(text, ResolveSntValue());
			}
			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildSummaryText(bool e, bool o, bool @as, bool by)
		{
			string text = "";
			if (e)
			{
				text = (string)ResolveJaxValue();
			}
			if (o)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text = (string)ConcatStrings(text, ResolveBozValue());
			}
			if (@as)
			{
				if (GetStringLength(text) > 0)
				{
					text += LicenseValidator.DecryptString(990);
				}
				text += (string)ResolveJaPValue();
			}
			if (by)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text = (string)ConcatStrings(text, ResolveY5Value());
			}
			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildDetailText(bool e, bool o, bool @as, bool by)
		{
			string text = "";
			if (e)
			{
				text = (string)ResolveJaxValue();
			}
			if (o)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, LicenseValidator.DecryptString(990));
				}
				text = (string)ConcatStrings(text, ResolveBozValue());
			}
			if (@as)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += JoinInfoParts();
			}
			if (by)
			{
				if (GetStringLength(text) > 0)
				{
					text = (string)ConcatStrings(text, ResolveObject(990));
				}
				text += ReadDeviceId();
			}
			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildCheckDigitText(bool e, bool o, bool @as, bool by)
		{
			string text = null;
			byte[] array = null;
			byte[] array2 = null;
			byte[] array3 = null;
			byte[] array4 = null;
			byte[] array5 = null;
			byte[] array6 = null;
			byte[] array7 = null;
			text = "";
			// The machine key store setting is applied before any hashing below, so every digit in
			// this method is computed under it.
			SetUseMachineKeyStore(true);
			if (e)
			{
				// Digits come from fixed byte positions 3 and 11, so ResolveBytesValue must return
				// at least 12 bytes here or indexing throws.
				array = (byte[])ResolveBytesValue(GetBytes2(GetUnicodeEncoding(), ResolveJaxValue()));
				text = (string)ConcatStrings(text, array[3].ToString((string)ResolveObject(996)));
				text = string.Concat(text, array[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			else
			{
				// With the first flag off, the text starts from a fixed value rather than empty,
				// so the later branches always have something to hash.
				text = (string)ResolveObject(1004);
			}
			if (o)
			{
				array2 = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes((string)ResolveBozValue()));
				text = (string)ConcatStrings(text, array2[3].ToString((string)ResolveObject(996)));
				text = string.Concat(text, array2[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			else
			{
				// The disabled branches hash the text built so far, so any change to an earlier
				// part or its format also changes these digits. This branch reads position 15 and
				// needs at least 16 bytes.
				array3 = (byte[])ResolveBytesValue(GetBytes2(Encoding.Unicode, text));
				text = (string)ConcatStrings(text, array3[15].ToString((string)ResolveObject(996)));
				text = (string)ConcatThreeStrings(text, array3[7].ToString((string)ResolveObject(996)), ResolveObject(990));
			}
			if (@as)
			{
				array4 = (byte[])ResolveBytesValue(GetBytes2(GetUnicodeEncoding(), ResolveJaPValue()));
				text = (string)ConcatStrings(text, array4[3].ToString((string)ResolveObject(996)));
				text = string.Concat(text, array4[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			else
			{
				array5 = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes(text));
				text = (string)ConcatStrings(text, array5[2].ToString(LicenseValidator.DecryptString(996)));
				text = string.Concat(text, array5[14].ToString(LicenseValidator.DecryptString(996)), LicenseValidator.DecryptString(990));
			}
			if (by)
			{
				array6 = (byte[])ResolveBytesValue(GetBytes2(GetUnicodeEncoding(), ResolveAkwValue()));
				text = (string)ConcatStrings(text, array6[3].ToString((string)ResolveObject(996)));
				text = (string)ConcatThreeStrings(text, array6[11].ToString((string)ResolveObject(996)), ResolveObject(990));
			}
			else
			{
				array7 = (byte[])ResolveBytesValue(GetBytes2(GetUnicodeEncoding(), text));
				text = (string)ConcatStrings(text, array7[1].ToString((string)ResolveObject(996)));
				text = string.Concat(text, array7[9].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
			}
			// The final two digits cover the whole accumulated text, so they change whenever any
			// earlier part does.
			byte[] array8 = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes(text));
			text = (string)ConcatStrings(text, array8[1].ToString((string)ResolveObject(996)));
			// No separator follows these last digits, unlike every earlier pair.
			text += array8[9].ToString(LicenseValidator.DecryptString(996));
			return text;
		}
	}
}
