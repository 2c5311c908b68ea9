/*
 * Builds part of the hardware-identity and licensing layer. DecodeString turns a text of
 * three-digit decimal groups into bytes, decrypts them with the instance's built-in key and maps
 * each byte to one character. The static constructor first sets up the embedded-assembly loader,
 * then runs startup code, and only then sets every cached identity string to empty with its Loaded
 * flag false. Nearly every other method is a static forwarder: it takes object arguments, casts
 * them to the concrete type and calls exactly one framework or project member, so a wrong argument
 * type throws InvalidCastException at the cast.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using EmbeddedResources;
using Licensing.Verification;

namespace HardwareIdentity;

internal sealed partial class IniFile
{
    /// <summary>
    /// Splits the input into three-character groups, parses each as a decimal byte, decrypts the
    /// bytes through a fresh IniFile instance with the flag set to true, and maps every decrypted
    /// byte to one character.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string DecodeString(string encoded)
    {
        // Integer division drops any trailing one or two characters; a 7-character input gives
        // count 2, read from offsets 0 and 3, and the character at index 6 is ignored.
        int count = GetStringLength(encoded) / 3;
        byte[] data = new byte[count];
        for (int i = 0; i < count; i++)
        {
            // Each group such as "065" must parse as a decimal number from 0 to 255; any other
            // text makes Convert.ToByte throw, so the method never returns a partial result.
            data[i] = ParseByte(SubstringOf(encoded, i * 3, 3));
        }
        MemoryStream stream = new MemoryStream();
        stream.Write(data, 0, data.Length);
        // Writing leaves the position at the end, so it is rewound to 0 to let the decryptor read
        // the bytes from the start.
        stream.Position = 0L;
        // A new instance per call means no decryptor state is shared between calls; the built-in
        // key belongs to the instance methods, not to this static code.
        IniFile decoder = new IniFile();
        data = (byte[])DecryptWithBuiltInKey(decoder, stream, true);
        string result = "";
        for (int i = 0; i < data.Length; i++)
        {
            // Each byte becomes the character with the same code point, so byte 233 gives U+00E9;
            // multi-byte text encodings are not decoded here.
            result = (string)ConcatObjects(result, ConvertByteToChar(data[i]));
        }
        return result;
    }

    /// <summary>
    /// Order matters: the embedded-assembly loader is initialized before RunStartup runs, and the
    /// cache assignments come after RunStartup, so anything RunStartup reads from these fields sees
    /// their default values (null strings, false flags) instead of the empty strings set here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static IniFile()
    {
        InitializeResources();
        RunStartup();
        // Each cached value has a paired Loaded flag; every pair starts as an empty string and
        // false.
        cachedDeviceId = "";
        cachedDeviceIdLoaded = false;
        cachedSerialNumber = "";
        cachedSerialNumberLoaded = false;
        cachedDeviceIdentifier = "";
        cachedDeviceIdentifierLoaded = false;
        cachedDiskSerialNumber = "";
        cachedDiskSerialNumberLoaded = false;
        cachedSecondaryIdentifier = "";
        cachedSecondaryIdentifierLoaded = false;
        cachedFirstPropertyValue = "";
        cachedFirstPropertyValueLoaded = false;
        cachedClassPropertyValue = "";
        cachedClassPropertyValueLoaded = false;
        cachedTrimmedPropertyValue = "";
        cachedTrimmedPropertyValueLoaded = false;
        cachedIdentity = "";
        cachedIdentityLoaded = false;
        cachedCompositeValue = "";
        cachedCompositeValueLoaded = false;
        cachedJoinedInfoParts = "";
        cachedJoinedInfoPartsLoaded = false;
        cachedQueriedFirstProperty = "";
        cachedQueriedFirstPropertyLoaded = false;
        cachedFoundPropertyValue = "";
        cachedFoundPropertyValueLoaded = false;
        cachedPropertyFallback = "";
        cachedPropertyFallbackLoaded = false;
    }

    /// <summary>
    /// Hands the integer index straight to LicenseValidator.DecryptString and returns its result
    /// typed as object.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveObject(int index)
    {
        return LicenseValidator.DecryptString(index);
    }

    /// <summary>
    /// A null argument throws NullReferenceException when Length is read; a non-string throws
    /// InvalidCastException.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int GetStringLength(object text)
    {
        return ((string)text).Length;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ConcatStrings(object first, object second)
    {
        return string.Concat((string)first, (string)second);
    }

    /// <summary>
    /// Returns a constant; together with ReturnFalse it gives callers a boolean that comes from a
    /// method call instead of a literal.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool ReturnTrue()
    {
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool ReturnFalse()
    {
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long GetStreamLength(object stream)
    {
        return ((Stream)stream).Length;
    }

    /// <summary>
    /// Returns the count of bytes actually read, which can be less than count and is 0 at the end
    /// of the stream.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ReadStream(object stream, object buffer, int offset, int count)
    {
        return ((Stream)stream).Read((byte[])buffer, offset, count);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetUnicodeEncoding()
    {
        // UTF-16 little-endian, two bytes for each BMP character.
        return Encoding.Unicode;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetDirectoryName(object path)
    {
        // Returns null for a root path or null input, which CreateDirectory would then reject.
        return Path.GetDirectoryName((string)path);
    }

    /// <summary>
    /// Creates every missing parent directory and succeeds without error if the directory already
    /// exists.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateDirectory(object path)
    {
        return Directory.CreateDirectory((string)path);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void WriteStream(object stream, object buffer, int offset, int count)
    {
        ((Stream)stream).Write((byte[])buffer, offset, count);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetEncodedString(object encoding, object bytes, int index, int count)
    {
        return ((Encoding)encoding).GetString((byte[])bytes, index, count);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void CloseStream(object stream)
    {
        ((Stream)stream).Close();
    }

    /// <summary>
    /// Convert.ToByte(char) throws OverflowException for characters above U+00FF.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static byte ConvertCharToByte(char value)
    {
        return Convert.ToByte(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetCipherMode(object algorithm, CipherMode mode)
    {
        ((SymmetricAlgorithm)algorithm).Mode = mode;
    }

    /// <summary>
    /// Writes the final padded block; it must run once, after the last Write and before the
    /// underlying MemoryStream is read, or the output is short.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void FlushCryptoStream(object stream)
    {
        ((CryptoStream)stream).FlushFinalBlock();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ToByteArray(object stream)
    {
        // Copies the entire buffer whatever the current Position is.
        return ((MemoryStream)stream).ToArray();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ConcatFourStrings(object first, object second, object third, object fourth)
    {
        return string.Concat((string)first, (string)second, (string)third, (string)fourth);
    }

    /// <summary>
    /// Returns the provider built by LicenseValidator.CreateAesProvider, typed as object.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveDefault()
    {
        return LicenseValidator.CreateAesProvider();
    }

    /// <summary>
    /// The key and IV arrays must match the algorithm's legal key and block sizes, or the call
    /// throws CryptographicException.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateEncryptor(object algorithm, object key, object iv)
    {
        return ((SymmetricAlgorithm)algorithm).CreateEncryptor((byte[])key, (byte[])iv);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static char GetCharAt(object text, int index)
    {
        return ((string)text)[index];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static DialogResult ShowMessage(object text)
    {
        // Shows a modal message box and blocks the calling thread until the user closes it.
        return MessageBox.Show((string)text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateDecryptor(object algorithm, object key, object iv)
    {
        return ((SymmetricAlgorithm)algorithm).CreateDecryptor((byte[])key, (byte[])iv);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetProperties(object managementObject)
    {
        // Gives the collection of all properties of a WMI object; entries are read through
        // GetPropertyByName and GetPropertyValue.
        return ((ManagementBaseObject)managementObject).Properties;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetPropertyValue(object property)
    {
        // The Value may be null when the WMI property is not set on that instance.
        return ((PropertyData)property).Value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetPropertyByName(object properties, object name)
    {
        return ((PropertyDataCollection)properties)[(string)name];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AddEntry(object node, object first, object second, object third)
    {
        ((ReportNode)node).AddEntry((string)first, (string)second, (string)third);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetSections(object document)
    {
        // Returns whatever Document.GetBuffer yields; the name GetSections is only the forwarder's
        // own.
        return ((Document)document).GetBuffer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool MoveNextObject(object enumerator)
    {
        // MoveNext must return true before GetCurrentObject is valid; false means the WMI
        // collection is exhausted.
        return ((ManagementObjectCollection.ManagementObjectEnumerator)enumerator).MoveNext();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void DisposeObject(object disposable)
    {
        ((IDisposable)disposable).Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetObjectEnumerator(object collection)
    {
        return ((ManagementObjectCollection)collection).GetEnumerator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetCurrentObject(object enumerator)
    {
        return ((ManagementObjectCollection.ManagementObjectEnumerator)enumerator).Current;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AddItem(object collection, object node)
    {
        ((CollectionAdder)collection).Add((ReportNode)node);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetInstances(object managementClass)
    {
        // Returns every instance of the WMI class as a collection, enumerated through
        // GetObjectEnumerator.
        return ((ManagementClass)managementClass).GetInstances();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void WriteTo(object document, object writer)
    {
        ((Document)document).Render((TextWriter)writer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateSha256()
    {
        // Each call creates a new hasher producing a 32-byte digest; callers dispose it through
        // DisposeObject.
        return SHA256.Create();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ComputeHash(object algorithm, object data)
    {
        return ((HashAlgorithm)algorithm).ComputeHash((byte[])data);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetBytes(object encoding, object text)
    {
        return ((Encoding)encoding).GetBytes((string)text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ReverseArray(object array)
    {
        // Reverses the array in place; nothing is returned, and the caller's array itself changes.
        Array.Reverse((Array)array);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ToBase64String(object bytes)
    {
        // Output length is 4 * ceil(n / 3) characters, so a 32-byte hash gives 44 characters
        // ending in one '='.
        return Convert.ToBase64String((byte[])bytes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object SerializeDocument(object document)
    {
        // Serialization is done by DisplaySettings.SerializeSection; this only casts and forwards.
        return DisplaySettings.SerializeSection((Document)document);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveTrimmedPropertyValue()
    {
        // The Resolve methods up to ResolveDeviceIdentifier each call one reader from another part
        // of this class and return its result typed as object.
        return ReadTrimmedPropertyValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveDiskSerialNumber()
    {
        return ReadDiskSerialNumber();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveClassPropertyValue()
    {
        return ReadClassPropertyValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveFirstPropertyValue()
    {
        return ReadFirstPropertyValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveManagementIdentity()
    {
        return QueryManagementIdentity();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveJoinedInfoParts()
    {
        return JoinInfoParts();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetUseMachineKeyStore(bool value)
    {
        // This is a static process-wide setting, so it affects every RSACryptoServiceProvider
        // created later in the process without explicit CspParameters.
        RSACryptoServiceProvider.UseMachineKeyStore = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveBytesValue(object bytes)
    {
        // Hands the byte array to LicenseValidator.HashBytes unchanged.
        return LicenseValidator.HashBytes((byte[])bytes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ConcatThreeStrings(object first, object second, object third)
    {
        return string.Concat((string)first, (string)second, (string)third);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveSerialNumber()
    {
        return ReadSerialNumber();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveSecondaryIdentifier()
    {
        return FindSecondaryIdentifier();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveDeviceIdentifier()
    {
        return FindDeviceIdentifier();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int IndexOfText(object text, object value)
    {
        // Culture-sensitive search; returns -1 when value is absent and 0 when value is empty.
        return ((string)text).IndexOf((string)value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ToUpperText(object text)
    {
        // Uses the current culture's casing rules, so results can differ between machine locales.
        return ((string)text).ToUpper();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool AreStringsEqual(object first, object second)
    {
        // Ordinal comparison of contents; two nulls are equal, and null differs from an empty
        // string.
        return (string)first == (string)second;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object SplitText(object text, object separators)
    {
        // Empty entries are kept, so "A,,B" split on ',' gives three parts, the middle one empty.
        return ((string)text).Split((char[])separators);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetManagementObjects(object searcher)
    {
        // Executes the WMI query held by the searcher; FetchManagementObjects does the same call
        // under another name.
        return ((ManagementObjectSearcher)searcher).Get();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetPropertyValueByName(object managementObject, object name)
    {
        // Reads a named WMI property value directly; the result may be null.
        return ((ManagementBaseObject)managementObject)[(string)name];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object TrimText(object text)
    {
        // Removes leading and trailing white space only; inner spaces stay.
        return ((string)text).Trim();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetListEnumerator(object list)
    {
        return ((ArrayList)list).GetEnumerator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetCurrentItem(object enumerator)
    {
        return ((IEnumerator)enumerator).Current;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static char ConvertIntToChar(int value)
    {
        // Convert.ToChar(int) throws OverflowException for values below 0 or above 65535.
        return Convert.ToChar(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ReplaceText(object text, object oldValue, object newValue)
    {
        // Replaces every occurrence; an empty oldValue throws ArgumentException.
        return ((string)text).Replace((string)oldValue, (string)newValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool MoveNextItem(object enumerator)
    {
        return ((IEnumerator)enumerator).MoveNext();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveDriveSerialNumber()
    {
        // Returns DiskSerialReader.ReadSerialNumber's result typed as object.
        return DiskSerialReader.ReadSerialNumber();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool AreStringsDifferent(object first, object second)
    {
        return (string)first != (string)second;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object FetchManagementObjects(object searcher)
    {
        return ((ManagementObjectSearcher)searcher).Get();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveBaseboardValue()
    {
        // Returns BaseboardReader.ReadValue's result typed as object.
        return BaseboardReader.ReadValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveCompositeFirstPart()
    {
        // The two composite parts come from GetLazyValue and ResolveCachedText, presumably
        // concatenated by a caller.
        return GetLazyValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveCompositeSecondPart()
    {
        return ResolveCachedText();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ConcatStringArray(object values)
    {
        // Null elements in the array count as empty strings in the result.
        return string.Concat((string[])values);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveQueriedFirstProperty()
    {
        return QueryFirstPropertyValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveFoundPropertyValue()
    {
        return FindPropertyValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object SubstringOf(object text, int startIndex, int length)
    {
        return ((string)text).Substring(startIndex, length);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static byte ParseByte(object text)
    {
        // Parses decimal text with the current culture; a null string gives 0, while text outside
        // 0 to 255 throws OverflowException.
        return Convert.ToByte((string)text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static byte ConvertIntToByte(int value)
    {
        // Throws OverflowException for values outside 0 to 255 instead of wrapping.
        return Convert.ToByte(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetStreamPosition(object stream, long position)
    {
        ((Stream)stream).Position = position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object DecryptWithBuiltInKey(object instance, object stream, bool flag)
    {
        // The four crypto forwarders cast the instance to IniFile and the stream to MemoryStream,
        // then pass the flag through unchanged.
        return ((IniFile)instance).DecryptStreamToBytes((MemoryStream)stream, flag);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object EncryptWithBuiltInKey(object instance, object stream, bool flag)
    {
        return ((IniFile)instance).EncryptStreamToBytes((MemoryStream)stream, flag);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveBytesToHex(object bytes)
    {
        // Returns BytesToHex's result for the given array.
        return BytesToHex((byte[])bytes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object EncryptWithKey(object instance, object stream, object key, bool flag)
    {
        // Same as EncryptWithBuiltInKey, but the caller supplies the key bytes.
        return ((IniFile)instance).EncryptStreamWithKey((MemoryStream)stream, (byte[])key, flag);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveConvertedText(object text)
    {
        // Hands the text to ConvertText unchanged.
        return ConvertText((string)text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object FromBase64String(object text)
    {
        // Throws FormatException when the text is not valid Base64, including a wrong length or
        // bad padding.
        return Convert.FromBase64String((string)text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object DecryptWithKey(object instance, object stream, object key, bool flag)
    {
        return ((IniFile)instance).DecryptStreamWithKey((MemoryStream)stream, (byte[])key, flag);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ConcatObjects(object first, object second)
    {
        // Each argument is turned into text with ToString, and null becomes empty, so ("a", 'b')
        // gives "ab".
        return string.Concat(first, second);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ResolveEncryptedHex(object bytes)
    {
        return EncryptToHex((byte[])bytes);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static char ConvertByteToChar(byte value)
    {
        // Byte 65 gives 'A'; each of the 256 byte values maps to U+0000 through U+00FF.
        return Convert.ToChar(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void InitializeResources()
    {
        // Must run before any code that depends on assemblies served by EmbeddedAssemblyLoader,
        // which is why the static constructor calls it first.
        EmbeddedAssemblyLoader.Initialize();
    }
}
