/*
 * Derives several hardware identifier strings from WMI data, each through a private static method
 * that computes its value once and keeps it in a static field paired with a loaded flag.
 * FindDeviceIdentifier and FindSecondaryIdentifier work in two passes: a first query yields
 * objects that pass a set of filters, and their key values are then matched against the objects of
 * a second query to find a usable value. The remaining readers walk the instances of one
 * management class and keep the first non-empty value of a chosen property. Query, class and
 * property names come from numbered ResolveObject and LicenseValidator.DecryptString lookups. The
 * loaded flags and cached values are static state shared by every caller of IniFile.
 */
using System;
using System.Collections;
using System.Management;
using System.Runtime.CompilerServices;
using Licensing.Verification;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        /// <summary>
        /// Returns a device identifier from two WMI passes, or an empty string when no object
        /// qualifies or any step throws. In the first pass an object with a usable value of
        /// property 1308 ends the search at once; objects that pass the filters without such a
        /// value only contribute their key to arrayList for the second pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindDeviceIdentifier()
        {
            // After the first call this is the only path taken, so a later caller gets the cached
            // value, which is "" after a caught exception.
            if (cachedDeviceIdentifierLoaded)
            {
                return cachedDeviceIdentifier;
            }
            // The flag is set before the lookup runs, so a failed or empty lookup is never
            // retried. Later calls return whatever cachedDeviceIdentifier holds at that point.
            cachedDeviceIdentifierLoaded = true;
            try
            {
                // Holds key values in the order the first query returns them, and the second pass
                // tries them in that same order.
                ArrayList arrayList = new ArrayList();
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher((string)ResolveObject(1192));
                ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(GetManagementObjects(managementObjectSearcher));
                try
                {
                    while (managementObjectEnumerator.MoveNext())
                    {
                        ManagementObject managementObject = (ManagementObject)GetCurrentObject(managementObjectEnumerator);
                        if (GetPropertyValueByName(managementObject, ResolveObject(1254)) == null)
                        {
                            continue;
                        }
                        if (GetPropertyValueByName(managementObject, ResolveObject(1140)) == null)
                        {
                            continue;
                        }
                        if (managementObject[(string)ResolveObject(1140)].ToString() == (string)ResolveObject(1170))
                        {
                            continue;
                        }
                        if (GetPropertyValueByName(managementObject, ResolveObject(1140)).ToString() == (string)ResolveObject(1180))
                        {
                            continue;
                        }
                        // A null value of property 1096 does not skip the object; only a value
                        // comparing equal to the decrypted string 1274 does.
                        if (GetPropertyValueByName(managementObject, ResolveObject(1096)) != null
                            && AreStringsEqual(GetPropertyValueByName(managementObject, ResolveObject(1096)).ToString(), LicenseValidator.DecryptString(1274)))
                        {
                            continue;
                        }
                        // A value is accepted only when it is non-null, not blank after trimming
                        // and does not start with character code 31. For example "  ABC  " is
                        // returned after TrimText, while "   " or a value starting with code 31
                        // falls through and the object's key goes to arrayList.
                        if (managementObject[LicenseValidator.DecryptString(1308)] != null)
                        {
                            object objectValue = GetPropertyValueByName(managementObject, ResolveObject(1308));
                            if (objectValue != null
                                && !AreStringsEqual(objectValue.ToString().Trim(), string.Empty)
                                && objectValue.ToString()[0] != Convert.ToChar(31))
                            {
                                cachedDeviceIdentifier = (string)TrimText(objectValue.ToString());
                                return cachedDeviceIdentifier;
                            }
                        }
                        arrayList.Add(GetPropertyValueByName(managementObject, ResolveObject(1254)).ToString());
                    }
                }
                finally
                {
                    if (managementObjectEnumerator != null)
                    {
                        ((IDisposable)managementObjectEnumerator).Dispose();
                    }
                }

                managementObjectSearcher = new ManagementObjectSearcher(LicenseValidator.DecryptString(1336));
                ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                IEnumerator listEnumerator = (IEnumerator)GetListEnumerator(arrayList);
                try
                {
                    while (MoveNextItem(listEnumerator))
                    {
                        // For each collected key, the second result set is scanned for an object
                        // whose property 1406 equals that key.
                        string s = (string)GetCurrentItem(listEnumerator);
                        ManagementObjectCollection.ManagementObjectEnumerator objectEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                        try
                        {
                            while (MoveNextObject(objectEnumerator))
                            {
                                ManagementObject managementObject = (ManagementObject)GetCurrentObject(objectEnumerator);
                                if (GetPropertyValueByName(managementObject, ResolveObject(1406)) == null)
                                {
                                    continue;
                                }
                                string text = managementObject[(string)ResolveObject(1406)].ToString();
                                if (!AreStringsEqual(text, s))
                                {
                                    continue;
                                }
                                // A matching object with a null value only moves the scan on to
                                // the next object, whereas the empty or code-31 cases below end
                                // the scan for this key with break, so the next key is tried.
                                if (GetPropertyValueByName(managementObject, ResolveObject(1308)) == null)
                                {
                                    continue;
                                }
                                object objectValue = GetPropertyValueByName(managementObject, ResolveObject(1308));
                                if (objectValue == null)
                                {
                                    break;
                                }
                                if (AreStringsEqual(objectValue.ToString(), string.Empty))
                                {
                                    break;
                                }
                                if (GetCharAt(objectValue.ToString(), 0) == ConvertIntToChar(31))
                                {
                                    break;
                                }
                                // Unlike the first pass, this result is passed through TrimText
                                // and then ReplaceText with the decrypted string 320 and an empty
                                // replacement before it is cached.
                                cachedDeviceIdentifier = (string)ReplaceText(TrimText(objectValue.ToString()), LicenseValidator.DecryptString(320), "");
                                return cachedDeviceIdentifier;
                            }
                        }
                        finally
                        {
                            if (objectEnumerator != null)
                            {
                                DisposeObject(objectEnumerator);
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = listEnumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch
            {
                // Any exception in either pass, including one thrown while disposing, ends up here
                // and the cached value becomes "".
                cachedDeviceIdentifier = "";
            }
            // Reached on every failure path, including the case where neither pass found a value,
            // in which the cached field is left as it was.
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadDiskSerialNumber()
        {
            // Runs once. If ResolveDriveSerialNumber throws, the resolved fallback string is cached and
            // returned on every later call.
            if (!cachedDiskSerialNumberLoaded)
            {
                cachedDiskSerialNumberLoaded = true;
                try
                {
                    // The cast needs ResolveDriveSerialNumber to return a string or null; any
                    // other type throws InvalidCastException, which the catch turns into the
                    // fallback from ResolveObject(1416).
                    cachedDiskSerialNumber = (string)ResolveDriveSerialNumber();
                }
                catch
                {
                    cachedDiskSerialNumber = (string)ResolveObject(1416);
                }
            }
            return cachedDiskSerialNumber;
        }

        /// <summary>
        /// Follows the same two-pass lookup as FindDeviceIdentifier, with these differences: the
        /// first pass only collects keys and never returns a value directly, there is no property
        /// 1096 filter, and the second-pass result is trimmed but not passed through ReplaceText.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindSecondaryIdentifier()
        {
            if (cachedSecondaryIdentifierLoaded)
            {
                return cachedSecondaryIdentifier;
            }
            // The flag is set before the queries, so a failed or empty lookup is not retried and
            // later calls get the cached value.
            cachedSecondaryIdentifierLoaded = true;
            try
            {
                ArrayList arrayList = new ArrayList();
                ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(new ManagementObjectSearcher(LicenseValidator.DecryptString(1192)).Get());
                try
                {
                    while (MoveNextObject(managementObjectEnumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
                        if (GetPropertyValueByName(managementObject, ResolveObject(1254)) == null)
                        {
                            continue;
                        }
                        if (GetPropertyValueByName(managementObject, LicenseValidator.DecryptString(1140)) == null)
                        {
                            continue;
                        }
                        if (GetPropertyValueByName(managementObject, ResolveObject(1140)).ToString() == (string)ResolveObject(1170))
                        {
                            continue;
                        }
                        // The object is skipped when AreStringsDifferent reports false for
                        // property 1140 and ResolveObject(1180), next to the ResolveObject(1170)
                        // exclusion above.
                        if (!AreStringsDifferent(GetPropertyValueByName(managementObject, LicenseValidator.DecryptString(1140)).ToString(), ResolveObject(1180)))
                        {
                            continue;
                        }
                        arrayList.Add(GetPropertyValueByName(managementObject, ResolveObject(1254)).ToString());
                    }
                }
                finally
                {
                    if (managementObjectEnumerator != null)
                    {
                        ((IDisposable)managementObjectEnumerator).Dispose();
                    }
                }

                // The second result set is fetched once through FetchManagementObjects and then
                // enumerated again for each key in arrayList.
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)FetchManagementObjects(new ManagementObjectSearcher(LicenseValidator.DecryptString(1336)));
                IEnumerator listEnumerator = arrayList.GetEnumerator();
                try
                {
                    while (MoveNextItem(listEnumerator))
                    {
                        string s = (string)GetCurrentItem(listEnumerator);
                        ManagementObjectCollection.ManagementObjectEnumerator objectEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                        try
                        {
                            while (objectEnumerator.MoveNext())
                            {
                                ManagementObject managementObject = (ManagementObject)GetCurrentObject(objectEnumerator);
                                if (GetPropertyValueByName(managementObject, ResolveObject(1406)) == null)
                                {
                                    continue;
                                }
                                if (!AreStringsEqual(GetPropertyValueByName(managementObject, ResolveObject(1406)).ToString(), s))
                                {
                                    continue;
                                }
                                // As in FindDeviceIdentifier, a missing value skips the object,
                                // but an empty value or one starting with character code 31 ends
                                // the scan for the current key.
                                if (managementObject[(string)ResolveObject(1308)] == null)
                                {
                                    continue;
                                }
                                object objectValue = managementObject[(string)ResolveObject(1308)];
                                if (objectValue == null)
                                {
                                    break;
                                }
                                if (AreStringsEqual(objectValue.ToString(), string.Empty))
                                {
                                    break;
                                }
                                if (GetCharAt(objectValue.ToString(), 0) == ConvertIntToChar(31))
                                {
                                    break;
                                }
                                // Only TrimText is applied, so the cached value may differ from
                                // what FindDeviceIdentifier would return for the same object.
                                cachedSecondaryIdentifier = (string)TrimText(objectValue.ToString());
                                return cachedSecondaryIdentifier;
                            }
                        }
                        finally
                        {
                            if (objectEnumerator != null)
                            {
                                ((IDisposable)objectEnumerator).Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = listEnumerator as IDisposable;
                    if (disposable != null)
                    {
                        DisposeObject(disposable);
                    }
                }
            }
            catch
            {
                cachedSecondaryIdentifier = "";
            }
            // The return value is empty whenever no match was returned above. cachedSecondaryIdentifier keeps
            // whatever it held before unless an exception occurred.
            return "";
        }

        /// <summary>
        /// Returns the first non-empty value of property 964 across the instances of the class from
        /// ResolveObject(908), reading the instances only on the first call. If no instance yields
        /// a non-empty value, the cache is set to string.Empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadFirstPropertyValue()
        {
            if (!cachedFirstPropertyValueLoaded)
            {
                // The flag is set after the try, so it is set even when the query throws. In that
                // case cachedFirstPropertyValue keeps its earlier value.
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass((string)ResolveObject(908));
                    ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetInstances(managementClass);
                    ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementObjectCollection.GetEnumerator();
                    try
                    {
                        while (MoveNextObject(managementObjectEnumerator))
                        {
                            ManagementObject managementObject = (ManagementObject)GetCurrentObject(managementObjectEnumerator);
                            if (AreStringsEqual(text, string.Empty))
                            {
                                try
                                {
                                    // When the property is absent or its Value is null this line
                                    // throws, and the empty inner catch moves on to the next
                                    // instance with text unchanged.
                                    text = ((PropertyData)GetPropertyByName(managementObject.Properties, ResolveObject(964))).Value.ToString();
                                    // A non-empty value ends the loop at once, so the first
                                    // instance with a value wins and later instances are never
                                    // read.
                                    if (text.Length != 0)
                                    {
                                        break;
                                    }
                                    text = string.Empty;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (managementObjectEnumerator != null)
                        {
                            DisposeObject(managementObjectEnumerator);
                        }
                    }
                    // Runs after normal completion or a break, but not when the outer catch is
                    // reached.
                    cachedFirstPropertyValue = text;
                }
                catch
                {
                }
                cachedFirstPropertyValueLoaded = true;
            }
            return cachedFirstPropertyValue;
        }

        /// <summary>
        /// Follows the pattern of ReadFirstPropertyValue for the class from DecryptString(1450) and
        /// property 1308. Here text is written to the cache unconditionally, so an outer exception
        /// caches string.Empty instead of leaving an earlier value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadClassPropertyValue()
        {
            if (!cachedClassPropertyValueLoaded)
            {
                string text = string.Empty;
                try
                {
                    if (AreStringsEqual(text, string.Empty))
                    {
                        ManagementClass managementClass = new ManagementClass(LicenseValidator.DecryptString(1450));
                        ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetInstances(managementClass);
                        ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                        try
                        {
                            while (managementObjectEnumerator.MoveNext())
                            {
                                ManagementObject managementObject = (ManagementObject)GetCurrentObject(managementObjectEnumerator);
                                if (AreStringsEqual(text, string.Empty))
                                {
                                    try
                                    {
                                        // A missing property or null Value throws here, and the
                                        // inner catch keeps text empty so the next instance is
                                        // tried.
                                        string serialNumber = ((PropertyData)GetPropertyByName(GetProperties(managementObject), ResolveObject(1308))).Value.ToString();
                                        text = serialNumber;
                                        if (text.Length != 0)
                                        {
                                            break;
                                        }
                                        text = string.Empty;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (managementObjectEnumerator != null)
                            {
                                DisposeObject(managementObjectEnumerator);
                            }
                        }
                    }
                }
                catch
                {
                }
                cachedClassPropertyValue = text;
                // The value is stored before the flag is set, and both run whether or not the
                // query threw.
                cachedClassPropertyValueLoaded = true;
            }
            return cachedClassPropertyValue;
        }

        /// <summary>
        /// Returns the value of property 1584 from the first instance of the class from
        /// ResolveObject(1492) whose property 1562 is true, passed through ReplaceText with
        /// ResolveObject(1608) and an empty replacement; the instances are read only on the first
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadTrimmedPropertyValue()
        {
            if (!cachedTrimmedPropertyValueLoaded)
            {
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass((string)ResolveObject(1492));
                    ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetInstances(managementClass);
                    ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementObjectCollection.GetEnumerator();
                    try
                    {
                        while (MoveNextObject(managementObjectEnumerator))
                        {
                            ManagementObject managementObject = (ManagementObject)GetCurrentObject(managementObjectEnumerator);
                            // The check runs at the start of each iteration, so the loop ends only
                            // after an instance has produced a non-empty text. If ReplaceText
                            // leaves an empty string, scanning continues with the next instance.
                            if (!AreStringsEqual(text, string.Empty))
                            {
                                break;
                            }
                            try
                            {
                                // Property 1562 is null-checked before the bool cast; a value of
                                // any other type throws InvalidCastException, which the inner
                                // catch swallows so the next instance is tried. An instance with
                                // no property 1584 leaves text empty.
                                if (GetPropertyValueByName(managementObject, ResolveObject(1562)) != null
                                    && (bool)GetPropertyValueByName(managementObject, ResolveObject(1562))
                                    && managementObject[(string)ResolveObject(1584)] != null)
                                {
                                    text = GetPropertyValueByName(managementObject, ResolveObject(1584)).ToString();
                                    text = (string)ReplaceText(text, ResolveObject(1608), "");
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (managementObjectEnumerator != null)
                        {
                            DisposeObject(managementObjectEnumerator);
                        }
                    }
                    // Reached only if enumeration completes. On an outer exception,
                    // cachedTrimmedPropertyValue keeps its earlier value, but the flag below is still set.
                    cachedTrimmedPropertyValue = text;
                }
                catch
                {
                }
                // The flag is set even when the outer catch ran, so the query is not repeated on
                // later calls.
                cachedTrimmedPropertyValueLoaded = true;
            }
            if (AreStringsEqual(cachedTrimmedPropertyValue, string.Empty))
            {
                cachedTrimmedPropertyValue = "";
            }
            return cachedTrimmedPropertyValue;
        }
    }
}
