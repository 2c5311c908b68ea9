using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using HardwareIdentity;
using Xunit;

// One class, so nothing else builds the CRC table while its unbuilt state is tried.
public class Crc32AndColorCodecTests
{
    [Fact]
    public void Crc32OfTheCheckInputAndItsUnbuiltTable()
    {
        FieldInfo built = typeof(IniFile.Crc32).GetField("tableBuilt", BindingFlags.NonPublic | BindingFlags.Static);
        built.SetValue(null, false);
        Assert.Throws<InvalidOperationException>(() => IniFile.Crc32.ComputeAsciiHash("123456789"));
        IniFile.Crc32.FeedPolynomial();
        Assert.Equal(0xCBF43926u, BitConverter.ToUInt32(IniFile.Crc32.ComputeAsciiHash("123456789"), 0));
        Assert.Equal(new byte[4], IniFile.Crc32.ComputeHash(new byte[0]));
        // Later polynomials are ignored once the table is built.
        IniFile.Crc32.InitializeTableWithInt(-1);
        Assert.Equal(0xEDB88320u, IniFile.Crc32.Polynomial);
    }

    [Fact]
    public void BuildKeysTakeTwentyDigitsOfTheChecksumAndTheSourceBytes()
    {
        // The identity source here is the adapter address; the format of each byte is hidden, so
        // bytes are written in plain decimal.
        string source = IniFile.BaseboardReader.ReadValue();
        IniFile.Crc32.FeedPolynomial();
        string digits = string.Concat(IniFile.Crc32.ComputeAsciiHash(source).Concat(Encoding.ASCII.GetBytes(source)).Select(b => b.ToString()));
        Assert.Equal(digits.Substring(0, 20), IniFile.ColorCodec.BuildKeyTwo(false, true, false, false));
        Assert.Equal(digits.Substring(0, 20), IniFile.ColorCodec.BuildKeyThree(false, true, false, false));
        // The disk serial source is "-1" without kernel32: too few digits for the five blocks.
        Assert.Throws<ArgumentOutOfRangeException>(() => IniFile.ColorCodec.BuildKeyOne(true, false, false, false));
    }
}

public class HashTests
{
    private static byte[] Sha256(byte[] data) => SHA256.Create().ComputeHash(data);

    [Fact]
    public void Sha256HelpersHashTheUtf16Text()
    {
        byte[] utf16 = Encoding.Unicode.GetBytes("abc");
        Assert.Equal(Sha256(utf16), IniFile.ComputeSha256("abc"));
        Assert.Equal(Sha256(utf16.Reverse().ToArray()), IniFile.ComputeSha256Raw("abc"));
        Assert.Equal(Convert.ToBase64String(Sha256(utf16)), IniFile.ComputeSha256Text("abc"));
        // ComputeHash2 passes the hash through the built-in key, which is hidden: it fails to 0.
        Assert.Equal("0", IniFile.ComputeHash2("abc"));
    }
}

public class AesTests
{
    private static readonly byte[] Key = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
    private static readonly byte[] Iv = Enumerable.Range(0, 16).Select(i => (byte)(i * 3)).ToArray();

    [Fact]
    public void CallersKeyAndIvDecryptForReal()
    {
        byte[] data = Encoding.ASCII.GetBytes("hardware identity");
        using (Aes aes = Aes.Create())
        {
            byte[] encrypted = aes.CreateEncryptor(Key, Iv).TransformFinalBlock(data, 0, data.Length);
            Assert.Equal(data, new IniFile().DecryptBytesWithKey(encrypted, Iv, Key));
        }
    }

    [Fact]
    public void BuiltInKeysAreHiddenSoEncryptionFallsBackAndDecryptionThrows()
    {
        var codec = new IniFile();
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "data");
        Assert.Equal(new byte[1], codec.EncryptFileBytes(path, false));
        Assert.ThrowsAny<CryptographicException>(() => codec.DecryptFileToBytes(path, true));
        Assert.ThrowsAny<CryptographicException>(() => codec.DecryptFileToString(path));
        Assert.Equal(new byte[1], codec.EncryptBytes(new byte[] { 1 }, true));
        Assert.Null(codec.EncryptToStream(new MemoryStream(new byte[] { 1 }), false));
        codec.EncryptStringToFile("text", path);
        Assert.Equal(new byte[1], File.ReadAllBytes(path));
        File.Delete(path);

        // A bare file name is written in the current folder.
        string before = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        codec.EncryptStringToFile("text", "bare.bin");
        Directory.SetCurrentDirectory(before);
        Assert.Equal(new byte[1], File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "bare.bin")));
    }

    [Fact]
    public void CallersKeyWithTheHiddenIvFallsBackOrThrows()
    {
        var codec = new IniFile();
        Assert.Equal("AA==", IniFile.EncryptString("text", Key));
        Assert.Equal("AA==", IniFile.DecryptString("text", Key));
        Assert.ThrowsAny<CryptographicException>(() => IniFile.DecryptFromBase64(Convert.ToBase64String(new byte[16]), Key));
        Assert.ThrowsAny<CryptographicException>(() => codec.DecryptBytes(new byte[16], Key));
        Assert.ThrowsAny<CryptographicException>(() => codec.DecryptStream(new MemoryStream(new byte[16]), Key));
    }
}

public class TextCodecTests
{
    [Fact]
    public void BytesToHexWritesEachByteInTheHiddenFormat()
    {
        Assert.Equal("1255", IniFile.BytesToHex(new byte[] { 1, 255 }));
        Assert.Equal("", IniFile.BytesToHex(new byte[0]));
    }

    [Fact]
    public void CodecsThatPassTheBuiltInKeyFallBackOrThrow()
    {
        Assert.Equal("0", IniFile.EncodeDate(new DateTime(2026, 12, 14)));
        Assert.Equal("0", IniFile.HexStringToBytes("ab"));
        Assert.ThrowsAny<CryptographicException>(() => IniFile.DecodeString("072101"));
        Assert.ThrowsAny<CryptographicException>(() => IniFile.DecodeDate("020026012014"));
    }

    [Fact]
    public void DecodeRejectsGroupsThatAreNotBytes()
    {
        Assert.Throws<FormatException>(() => IniFile.DecodeString("07x"));
        Assert.Throws<OverflowException>(() => IniFile.DecodeString("256"));
        Assert.Throws<OverflowException>(() => IniFile.HexStringToBytes("\u0100"));
    }
}

public class HardwareReportTests
{
    [Fact]
    public void ReportHasNoSectionsWhereWmiIsNotServed()
    {
        string path = Path.GetTempFileName();
        Assert.Equal(0, IniFile.CollectSystemInfo().GetBuffer().Count);
        IniFile.SaveBytesToFile(path);
        Assert.Empty(File.ReadAllBytes(path));
        File.Delete(path);
        Assert.Throws<NotImplementedException>(() => new IniFile().BuildHardwareReport());
        Assert.Throws<NotImplementedException>(() => new IniFile().ToHexString());
    }
}

public class IdentityKeyTests
{
    private static string Digits(byte[] hash, int first, int second) => hash[first].ToString() + hash[second];

    private static byte[] Hash(string text) => SHA256.Create().ComputeHash(Encoding.Unicode.GetBytes(text));

    [Fact]
    public void LookupKeyStartsWithTheIdentityHash()
    {
        string key = IniFile.ComposeLookupKey(false, true, false, false);
        Assert.StartsWith(Digits(Hash(IniFile.BaseboardReader.ReadValue()), 3, 11), key);
        Assert.Equal(key, IniFile.ColorCodec.ComposeKeyViaHelper(false, true, false, false));
    }

    [Fact]
    public void DisabledSectionsHashTheKeyBuiltSoFar()
    {
        string key = Digits(Hash(""), 15, 7);
        key += Digits(Hash(key), 2, 14);
        key += Digits(Hash(key), 1, 9);
        key += Digits(Hash(key), 1, 9);
        Assert.Equal(key, IniFile.ComposeSecondaryKey(false, false, false, false));
        Assert.Equal(key, IniFile.ColorCodec.ComposeKeyFromFlags(false, false, false, false));
        Assert.Equal(key, IniFile.ComposeLookupKey(false, false, false, false));
        Assert.NotEqual(key, IniFile.BuildCheckDigitText(false, true, false, false));
        Assert.Equal(IniFile.BuildCheckDigitText(true, true, true, true), IniFile.ColorCodec.ComposeKeyDirect(true, true, true, true));
    }

    [Fact]
    public void LicenceKeyCheckRefuses()
    {
        Assert.False(IniFile.ColorCodec.IsValidKey(null, false, false, false, false));
        // The separator the check strips is hidden and empty, so String.Replace refuses every key.
        Assert.Throws<ArgumentException>(() => IniFile.ColorCodec.IsValidKey("ABCD-EFGH-IJKL-MNOP", true, true, true, true));
    }
}

public class RsaKeyTests
{
    [Fact]
    public void ImportedKeyVerifiesItsOwnSignatureOnly()
    {
        var rsa = new RSACryptoServiceProvider(1024);
        byte[] data = Encoding.ASCII.GetBytes("licence");
        byte[] signature = rsa.SignData(data, CryptoConfig.MapNameToOID("SHA256"));
        var encoder = new IniFile.ByteEncoder(new RSACryptoServiceProvider());
        encoder.ImportKey(Convert.ToBase64String(new byte[32]) + "|" + rsa.ToXmlString(false));

        Assert.True(IniFile.ByteEncoder.VerifyHash(encoder.Rsa(), data, signature));
        signature[0] ^= 1;
        Assert.False(IniFile.ByteEncoder.VerifyHash(encoder.Rsa(), data, signature));
        Assert.False(IniFile.ByteEncoder.VerifyHash(null, data, signature));
        Assert.Equal(Convert.ToBase64String(new byte[32]) + "|" + rsa.ToXmlString(false), encoder.ExportKeyString());
    }

    [Fact]
    public void KeyShapesAndTheSavedFileRoundTrip()
    {
        var encoder = new IniFile.ByteEncoder(new RSACryptoServiceProvider());
        encoder.ImportKey(string.Concat(Enumerable.Range(0, 32).Select(i => i.ToString("000"))));
        Assert.Equal(Enumerable.Range(0, 32).Select(i => (byte)i), encoder.KeyBytes());
        Assert.True(encoder.UsesBinaryFormat());
        encoder.ImportKey(new string('A', 32));
        Assert.Equal(Enumerable.Repeat((byte)'A', 32), encoder.KeyBytes());
        encoder.ImportKey("");
        Assert.Equal(32, encoder.KeyBytes().Length);
        Assert.False(encoder.UsesBinaryFormat());
        Assert.Throws<FormatException>(() => encoder.ImportKey("not a key"));

        string xml = new RSACryptoServiceProvider(1024).ToXmlString(true);
        encoder.ImportKey(Convert.ToBase64String(new byte[] { 7 }) + "|" + xml);
        string path = Path.GetTempFileName();
        encoder.SaveKey(path);
        var loaded = new IniFile.ByteEncoder(new RSACryptoServiceProvider());
        loaded.LoadKey(path);
        Assert.Equal(encoder.ToString(), loaded.ToString());
        Assert.Equal(new byte[] { 7 }, loaded.KeyBytes());

        File.WriteAllBytes(path, new byte[32]);
        loaded.LoadKey(path);
        Assert.True(loaded.UsesBinaryFormat());
        Assert.Equal(new byte[32], loaded.KeyBytes());
        File.Delete(path);
    }
}

public class ColorTests
{
    [Fact]
    public void ColorsWriteEachChannelAndReadThreeDigitFields()
    {
        Assert.Equal("102030", IniFile.ColorCodec.ColorToHex(Color.FromArgb(10, 20, 30)));
        Assert.Equal(Color.FromArgb(10, 20, 30), IniFile.ColorCodec.HexToColor("010020030"));
        Assert.Throws<ArgumentOutOfRangeException>(() => IniFile.ColorCodec.HexToColor("01002"));
        Assert.Throws<OverflowException>(() => IniFile.ColorCodec.HexToColor("300020030"));
    }

    [Fact]
    public void DrawIcon2PaintsTheIconAtTheOrigin()
    {
        using (var bitmap = new Bitmap(32, 32))
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            IniFile.ColorCodec.DrawIcon2(SystemIcons.Error, graphics);
            Assert.Contains(Enumerable.Range(0, 32 * 32), i => bitmap.GetPixel(i % 32, i / 32).A != 0);
        }
    }
}
