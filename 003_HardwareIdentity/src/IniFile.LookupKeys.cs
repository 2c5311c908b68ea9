/*
 * Builds machine-bound key strings by appending hex-like fragments taken from fixed byte positions
 * of hashed or encoded values, and reads one property from a management class into per-process
 * cached strings. Each compose method runs five stages in a fixed order, and every stage appends
 * two formatted bytes. An enabled stage draws its bytes from an external machine value, while a
 * disabled stage draws them from the key built so far. The key therefore depends on the flag
 * pattern as well as on the values. The two readers enumerate management instances, drop those
 * that match exclusion tests, keep the first surviving property value, and cache the part after
 * its last backslash behind a loaded flag.
 */
using Licensing.Verification;
using System;
using System.Management;
using System.Text;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        /// <summary>
        /// Stages run in this order: first property, identity, joined info parts, secondary
        /// identifier, then a closing stage that always reads the key itself. Turning a flag off
        /// does not drop a segment, because the stage still appends two bytes derived from the
        /// current key. For that reason the result for given flags changes whenever any earlier
        /// stage's output changes. Callers comparing keys must pass the same four flags on both
        /// sides.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string ComposeLookupKey(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeSecondaryIdentifier)
        {
            string key = "";
            // Runs once before any hashing in this method, so every HashBytes call below happens
            // after this setting has been applied.
            SetUseMachineKeyStore(true);

            // With the first flag off, the key starts from a resolved string instead of empty, and
            // later disabled stages hash or encode that string.
            if (!includeFirstProperty)
            {
                key = (string)ResolveObject(1004);
            }
            else
            {
                // Only bytes 3 and 11 of this hash are used, so the hash must be at least 12 bytes
                // long.
                byte[] firstHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), ReadFirstPropertyValue()));
                // Each byte is formatted with the same resolved format string, so the width of
                // each fragment comes from that string and not from this code.
                key = (string)ConcatStrings(key, firstHash[3].ToString((string)ResolveObject(996)));
                // Every stage except the closing one ends with the resolved ResolveObject(990)
                // piece between fragments.
                key = (string)ConcatThreeStrings(key, firstHash[11].ToString((string)ResolveObject(996)), ResolveObject(990));
            }

            if (includeIdentity)
            {
                byte[] identityHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), QueryManagementIdentity()));
                key += identityHash[3].ToString(LicenseValidator.DecryptString(996));
                key = string.Concat(key, identityHash[11].ToString((string)ResolveObject(996)), (string)ResolveObject(990));
            }
            else
            {
                // With identity off, the key built so far is hashed and bytes 15 and 7 are taken,
                // so this path needs a hash of at least 16 bytes.
                byte[] keyHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), key));
                key = (string)ConcatStrings(key, keyHash[15].ToString((string)ResolveObject(996)));
                key = (string)ConcatThreeStrings(key, keyHash[7].ToString((string)ResolveObject(996)), ResolveObject(990));
            }

            if (includeJoinedInfoParts)
            {
                byte[] joinedInfoHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), ResolveJoinedInfoParts()));
                key += joinedInfoHash[3].ToString((string)ResolveObject(996));
                key = string.Concat(key, joinedInfoHash[11].ToString(LicenseValidator.DecryptString(996)), LicenseValidator.DecryptString(990));
            }
            else
            {
                // This path passes the encoded key through ResolveBytesValue rather than HashBytes
                // and takes positions 2 and 14 of the result.
                byte[] keyBytes = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes(key));
                key = (string)ConcatStrings(key, keyBytes[2].ToString((string)ResolveObject(996)));
                key = (string)ConcatThreeStrings(key, keyBytes[14].ToString((string)ResolveObject(996)), ResolveObject(990));
            }

            if (includeSecondaryIdentifier)
            {
                // Unlike the first three enabled stages, the secondary identifier goes through
                // ResolveBytesValue instead of LicenseValidator.HashBytes.
                byte[] secondaryIdentifierBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), ResolveSecondaryIdentifier()));
                key += secondaryIdentifierBytes[3].ToString((string)ResolveObject(996));
                key = (string)ConcatThreeStrings(key, secondaryIdentifierBytes[11].ToString(LicenseValidator.DecryptString(996)), ResolveObject(990));
            }
            else
            {
                // Here the encoding is Encoding.Unicode itself rather than the object from
                // GetUnicodeEncoding, and bytes 1 and 9 are read.
                byte[] unicodeBytes = (byte[])ResolveBytesValue(GetBytes(Encoding.Unicode, key));
                key = (string)ConcatStrings(key, unicodeBytes[1].ToString((string)ResolveObject(996)));
                key = string.Concat(key, unicodeBytes[9].ToString((string)ResolveObject(996)), LicenseValidator.DecryptString(990));
            }

            // The closing stage always runs, reads bytes 1 and 9, and appends no
            // ResolveObject(990) piece, so the key always ends with a formatted byte.
            byte[] finalBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), key));
            key += finalBytes[1].ToString((string)ResolveObject(996));
            key = (string)ConcatStrings(key, finalBytes[9].ToString(LicenseValidator.DecryptString(996)));
            return key;
        }

        /// <summary>
        /// Follows the same five-stage shape as ComposeLookupKey, but the inputs and positions
        /// differ. The first value comes from ResolveFirstPropertyValue, and the last optional
        /// value comes from ResolveDeviceIdentifier. The disabled identity and joined-info stages
        /// encode with Encoding.Unicode, and the disabled fourth stage reads bytes 1 and 9 instead
        /// of 3 and 11. As a result, the two methods can return different keys for the same flags.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string ComposeSecondaryKey(bool includeFirstProperty, bool includeIdentity, bool includeJoinedInfoParts, bool includeDeviceIdentifier)
        {
            string key = "";
            SetUseMachineKeyStore(true);

            if (!includeFirstProperty)
            {
                // The same resolved starting string as in ComposeLookupKey, so differences between
                // the two keys arise only in later stages.
                key = (string)ResolveObject(1004);
            }
            else
            {
                byte[] firstPropertyHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), ResolveFirstPropertyValue()));
                key = (string)ConcatStrings(key, firstPropertyHash[3].ToString((string)ResolveObject(996)));
                key = string.Concat(key, firstPropertyHash[11].ToString(LicenseValidator.DecryptString(996)), (string)ResolveObject(990));
            }

            if (includeIdentity)
            {
                byte[] identityHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), QueryManagementIdentity()));
                key = (string)ConcatStrings(key, identityHash[3].ToString((string)ResolveObject(996)));
                key = (string)ConcatThreeStrings(key, identityHash[11].ToString(LicenseValidator.DecryptString(996)), ResolveObject(990));
            }
            else
            {
                // The key so far is hashed with Encoding.Unicode, and bytes 15 and 7 are taken,
                // which requires a hash of at least 16 bytes.
                byte[] keyHash = LicenseValidator.HashBytes((byte[])GetBytes(Encoding.Unicode, key));
                key += keyHash[15].ToString((string)ResolveObject(996));
                key = (string)ConcatThreeStrings(key, keyHash[7].ToString(LicenseValidator.DecryptString(996)), LicenseValidator.DecryptString(990));
            }

            if (includeJoinedInfoParts)
            {
                byte[] joinedInfoHash = LicenseValidator.HashBytes((byte[])GetBytes(GetUnicodeEncoding(), ResolveJoinedInfoParts()));
                key = (string)ConcatStrings(key, joinedInfoHash[3].ToString(LicenseValidator.DecryptString(996)));
                key = (string)ConcatThreeStrings(key, joinedInfoHash[11].ToString(LicenseValidator.DecryptString(996)), ResolveObject(990));
            }
            else
            {
                // Raw UTF-16 bytes of the key are read at positions 2 and 14, so the key must be
                // at least 8 characters long at this point.
                byte[] unicodeBytes = (byte[])ResolveBytesValue(GetBytes(Encoding.Unicode, key));
                key = (string)ConcatStrings(key, unicodeBytes[2].ToString((string)ResolveObject(996)));
                key = (string)ConcatThreeStrings(key, unicodeBytes[14].ToString(LicenseValidator.DecryptString(996)), LicenseValidator.DecryptString(990));
            }

            if (includeDeviceIdentifier)
            {
                // The device identifier is passed through ResolveBytesValue, not HashBytes, and
                // bytes 3 and 11 of the result are used.
                byte[] deviceIdentifierBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), ResolveDeviceIdentifier()));
                key += deviceIdentifierBytes[3].ToString((string)ResolveObject(996));
                key = (string)ConcatThreeStrings(key, deviceIdentifierBytes[11].ToString((string)ResolveObject(996)), LicenseValidator.DecryptString(990));
            }
            else
            {
                // When the device flag is off, bytes 1 and 9 are taken from the encoded key,
                // unlike the 2 and 14 used in ComposeLookupKey's equivalent stage.
                byte[] keyBytes = (byte[])ResolveBytesValue(((Encoding)GetUnicodeEncoding()).GetBytes(key));
                key = (string)ConcatStrings(key, keyBytes[1].ToString(LicenseValidator.DecryptString(996)));
                key = (string)ConcatThreeStrings(key, keyBytes[9].ToString((string)ResolveObject(996)), ResolveObject(990));
            }

            // The closing stage matches ComposeLookupKey's: bytes 1 and 9 of the encoded key with
            // no trailing piece.
            byte[] finalBytes = (byte[])ResolveBytesValue(GetBytes(GetUnicodeEncoding(), key));
            key = (string)ConcatStrings(key, finalBytes[1].ToString((string)ResolveObject(996)));
            key = (string)ConcatStrings(key, finalBytes[9].ToString((string)ResolveObject(996)));
            return key;
        }

        /// <summary>
        /// The loaded flag is set before the query runs, so each later call returns the cached
        /// value, even when the query failed and cached an empty string. This method adds an
        /// exclusion on property 1096 that ReadSerialNumber lacks, so the two readers can return
        /// different values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadDeviceId()
        {
            if (cachedDeviceIdLoaded)
            {
                return cachedDeviceId;
            }

            cachedDeviceIdLoaded = true;
            try
            {
                string text = string.Empty;
                // Instances of the class named by ResolveObject(1018) are enumerated, and property
                // 1052 of each is examined.
                ManagementClass managementClass = new ManagementClass((string)ResolveObject(1018));
                ManagementObjectCollection managementObjcts = (ManagementObjectCollection)GetInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator managementEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjcts);
                ManagementObject managementObject;
                string[] strArray;
                try
                {
                    // Each instance has its own empty catch, so an exception on one instance moves
                    // on to the next instead of ending the scan.
                    while (MoveNextObject(managementEnumerator))
                    {
                        managementObject = (ManagementObject)GetCurrentObject(managementEnumerator);
                        try
                        {
                            if (text == string.Empty)
                            {
                                // Instances with no property 1052, or with a null value for it,
                                // are skipped without changing text.
                                if (GetPropertyByName(GetProperties(managementObject), ResolveObject(1052)) == null || managementObject.Properties[LicenseValidator.DecryptString(1052)].Value == null)
                                {
                                    continue;
                                }

                                text = GetPropertyValue(((PropertyDataCollection)GetProperties(managementObject))[(string)ResolveObject(1052)]).ToString();

                                // The value is rejected when IndexOfText finds the resolved 1078
                                // text in it.
                                if (GetStringLength(text) > 0 && IndexOfText(text, ResolveObject(1078)) >= 0)
                                {
                                    text = "";
                                }

                                // The value is also rejected when the upper-cased value of
                                // property 1096 contains the resolved 1118 text. This check is
                                // made only when that property exists and is non-null.
                                if (GetPropertyByName(GetProperties(managementObject), LicenseValidator.DecryptString(1096)) != null
                                    && GetPropertyValue(GetPropertyByName(GetProperties(managementObject), LicenseValidator.DecryptString(1096))) != null
                                    && IndexOfText(ToUpperText(GetPropertyValue(GetPropertyByName(GetProperties(managementObject), ResolveObject(1096))).ToString()), ResolveObject(1118)) >= 0)
                                {
                                    text = "";
                                }

                                // When property 1140 is present and non-null, a value equal to
                                // either resolved 1170 or 1180 rejects the instance.
                                if (((PropertyDataCollection)GetProperties(managementObject))[(string)ResolveObject(1140)] != null
                                    && GetPropertyValue(GetPropertyByName(GetProperties(managementObject), ResolveObject(1140))) != null)
                                {
                                    if (AreStringsEqual(GetPropertyValue(((PropertyDataCollection)GetProperties(managementObject))[(string)ResolveObject(1140)]).ToString(), ResolveObject(1170)))
                                    {
                                        text = "";
                                    }

                                    if (AreStringsEqual(GetPropertyValue(managementObject.Properties[LicenseValidator.DecryptString(1140)]).ToString(), ResolveObject(1180)))
                                    {
                                        text = "";
                                    }
                                }

                                // The first value that survives every test ends the scan, so later
                                // instances are never read.
                                if (GetStringLength(text) != 0)
                                {
                                    break;
                                }

                                text = string.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // The enumerator is disposed on both normal exit and exceptions. The outer
                    // catch still turns any exception into an empty cached value.
                    if (managementEnumerator != null)
                    {
                        ((IDisposable)managementEnumerator).Dispose();
                    }
                }

                if (AreStringsEqual(text, string.Empty))
                {
                    text = "";
                }
                cachedDeviceId = text;
                // Only the last element that SplitText returns for the backslash separator is
                // kept. With string.Split semantics, "A\B\C" becomes "C", and a value with no
                // backslash is kept whole.
                if (GetStringLength(cachedDeviceId) > 0)
                {
                    string value = cachedDeviceId;
                    char[] separator = new[] { '\\' };
                    strArray = (string[])SplitText(value, separator);
                    cachedDeviceId = strArray[strArray.Length - 1];
                }
            }
            catch
            {
                // Any failure outside the per-instance catch caches an empty string, and the flag
                // set earlier stops a retry.
                cachedDeviceId = "";
            }
            return cachedDeviceId;
        }

        /// <summary>
        /// Follows the same scan as ReadDeviceId over the same class and property, with separate
        /// cache fields. It has no test on property 1096, so an instance that ReadDeviceId rejects
        /// for that reason can supply this value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadSerialNumber()
        {
            if (cachedSerialNumberLoaded)
            {
                return cachedSerialNumber;
            }

            cachedSerialNumberLoaded = true;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass((string)ResolveObject(1018));
                ManagementObjectCollection managementObjcts = (ManagementObjectCollection)GetInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator managementEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjcts);
                ManagementObject managementObject;
                string[] strArray;
                try
                {
                    while (MoveNextObject(managementEnumerator))
                    {
                        managementObject = (ManagementObject)GetCurrentObject(managementEnumerator);
                        try
                        {
                            if (text == string.Empty)
                            {
                                // Absent or null 1052 properties are checked in two steps, and
                                // either one skips the instance.
                                if (GetPropertyByName(GetProperties(managementObject), ResolveObject(1052)) == null)
                                {
                                    continue;
                                }

                                if (GetPropertyValue(GetPropertyByName(GetProperties(managementObject), ResolveObject(1052))) == null)
                                {
                                    continue;
                                }

                                // The value is read through PropertyData.Value directly, which is
                                // safe here because the previous check has already ruled out null.
                                text = ((PropertyData)GetPropertyByName(GetProperties(managementObject), LicenseValidator.DecryptString(1052))).Value.ToString();

                                if (GetStringLength(text) > 0 && IndexOfText(text, LicenseValidator.DecryptString(1078)) >= 0)
                                {
                                    text = "";
                                }

                                if (GetPropertyByName(GetProperties(managementObject), ResolveObject(1140)) != null
                                    && GetPropertyValue(GetPropertyByName(managementObject.Properties, ResolveObject(1140))) != null)
                                {
                                    if (GetPropertyValue(GetPropertyByName(GetProperties(managementObject), ResolveObject(1140))).ToString() == (string)ResolveObject(1170))
                                    {
                                        text = "";
                                    }

                                    if (AreStringsEqual(((PropertyData)GetPropertyByName(GetProperties(managementObject), ResolveObject(1140))).Value.ToString(), ResolveObject(1180)))
                                    {
                                        text = "";
                                    }
                                }

                                // The first surviving non-empty value stops the scan.
                                if (GetStringLength(text) != 0)
                                {
                                    break;
                                }

                                text = string.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    if (managementEnumerator != null)
                    {
                        // The enumerator is released through DisposeObject, whether the scan ends
                        // normally or by exception.
                        DisposeObject(managementEnumerator);
                    }
                }

                if (AreStringsEqual(text, string.Empty))
                {
                    text = "";
                }
                cachedSerialNumber = text;
                if (GetStringLength(cachedSerialNumber) > 0)
                {
                    // Only the segment after the last backslash is kept, as in ReadDeviceId.
                    string value = cachedSerialNumber;
                    char[] separator = new[] { '\\' };
                    strArray = (string[])SplitText(value, separator);
                    cachedSerialNumber = strArray[strArray.Length - 1];
                }
            }
            catch
            {
                // Any outer failure leaves an empty cached serial number for the rest of the
                // process.
                cachedSerialNumber = "";
            }
            return cachedSerialNumber;
        }
    }
}
