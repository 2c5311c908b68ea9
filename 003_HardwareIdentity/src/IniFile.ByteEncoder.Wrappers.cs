/*
 * Thin typed wrappers cast their object arguments and forward them to framework calls: byte
 * parsing, Base64, string concatenation, disposal, stream reads and RSA signature checks. Each
 * cast throws InvalidCastException when an argument has the wrong runtime type.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Licensing.Verification;

namespace HardwareIdentity
{
internal sealed partial class IniFile
{
internal sealed partial class ByteEncoder
{
#region Methods
internal static byte ParseByte(object value)
{
	return Convert.ToByte((string)value);
}
internal static object ToBase64(object data)
{
	return Convert.ToBase64String((byte[])data);
}
internal static object GetString(int id)
{
	return LicenseValidator.DecryptString(id);
}
internal static object ConcatStrings(object first, object second, object third)
{
	return string.Concat((string)first, (string)second, (string)third);
}
internal static void DisposeObject(object target)
{
	((IDisposable)target).Dispose();
}
internal static int ReadStream(object stream, object buffer, int offset, int count)
{
	return ((Stream)stream).Read((byte[])buffer, offset, count);
}
internal static bool VerifyIntegrity(object verifier, object data, object signature)
{
	// Returns true only when the signature matches the data hashed with SHA-256 under the
	// verifier's key.
	return ((RSACryptoServiceProvider)verifier).VerifyData((byte[])data, CryptoConfig.MapNameToOID("SHA256"), (byte[])signature);
}
#endregion
}
}
}
