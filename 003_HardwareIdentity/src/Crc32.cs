/*
 * Computes a table-driven, reflected CRC-32 checksum over raw bytes or encoded strings, and
 * returns it as four bytes or as a hex string. A shared static 256-entry table must first be built
 * by InitializeTable or one of its wrappers, because ComputeHash throws until then. After the
 * first build, the table and polynomial stay fixed for the process, since later initialize calls
 * return early.
 */
using System;
using System.Text;
using Licensing.Verification;

namespace HardwareIdentity
{
internal sealed partial class IniFile
{
internal sealed class Crc32
{
#region Static Variables
static uint[] crcTable;
static uint crcPolynomial;
static bool tableBuilt = false;
#endregion

#region Constructors
static Crc32()
{
	crcTable = new uint[256];
	crcPolynomial = 0xedb88320;
}
private Crc32()
{
}
#endregion

#region Properties
#endregion

#region Static Methods
public static bool IsTableBuilt()
{
	return tableBuilt;
}
[CLSCompliant(false)]
public static uint Polynomial { get { return crcPolynomial; } }
[CLSCompliant(false)]
public static void InitializeTable(uint polynomial)
{
	uint index = 0;
	uint bit = 0;
	uint entry = 0;
	// A second call, even with a different polynomial, leaves the existing table and Polynomial
	// unchanged.
	if (tableBuilt)
	{
		return;
	}
	crcPolynomial = polynomial;
	for (index = 0; index < 256; index++)
	{
		entry = index;
		// Each entry is the CRC of one byte value: eight right shifts, XORing in the polynomial
		// whenever the bit shifted out was 1.
		for (bit = 8; bit > 0; bit--)
		{
			if ((entry & 1) == 1)
			{
				entry = (entry >> 1) ^ crcPolynomial;
			}
			else
			{
				entry >>= 1;
			}
		}
		crcTable[index] = entry;
	}
	tableBuilt = true;
}
public static void InitializeTableWithInt(int value)
{
	// This reinterprets the int's bits, so -1 becomes 0xFFFFFFFF instead of failing on a negative
	// value.
	byte[] bytes = BitConverter.GetBytes(value);
	uint number = BitConverter.ToUInt32(bytes, 0);
	InitializeTable(number);
}
public static void InitializeTableWithLong(long value)
{
	uint number = (uint)(value & 0xFFFFFFFF);
	InitializeTable(number);
}
public static void FeedPolynomial()
{
	InitializeTable(0xedb88320);
}
public static byte[] ComputeHash(byte[] data)
{
	byte[] result = null;
	uint checksum = 0;
	uint length = 0;
	uint crc = uint.MaxValue;
	if (!tableBuilt)
	{
		throw new InvalidOperationException(LicenseValidator.DecryptString(2476));
	}
	length = (uint)data.Length;
	for (uint position = 0; position < length; position++)
	{
		// Each byte is XORed with the low byte of the running CRC to pick a table entry. Starting
		// from all ones and inverting at the end gives the usual CRC-32 framing, so empty input
		// yields 0.
		crc = (crc >> 8) ^ crcTable[data[position] ^ (crc & 0xFF)];
	}
	checksum = ~crc;
	// BitConverter uses machine byte order, so on little-endian hosts the low checksum byte comes
	// first.
	result = BitConverter.GetBytes(checksum);
	return result;
}
public static byte[] ComputeAsciiHash(string text)
{
	return ComputeStringHash(text, Encoding.ASCII);
}
public static string ToHexString(string text)
{
	string result = "";
	byte[] hash = ComputeStringHash(text, Encoding.ASCII);
	for (int index = 0; index < hash.Length; index++)
	{
		result += hash[index].ToString(LicenseValidator.DecryptString(996));
	}
	return result;
}
public static byte[] ComputeStringHash(string text, Encoding encoding)
{
	byte[] bytes = encoding.GetBytes(text);
	return ComputeHash(bytes);
}
#endregion
}
}
}
