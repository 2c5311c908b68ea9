/*
 * These methods read identity text for the machine from WMI through System.Management and keep
 * each result in a pair of static fields: a value and a loaded flag. QueryFirstPropertyValue,
 * FindPropertyValue and QueryPropertyFallback each scan the instances of one WMI class and return
 * the first non-empty value of one property, or an empty string. QueryManagementIdentity first
 * takes ResolveBaseboardValue and scans a second class only when that is empty.
 * BuildCompositeValue and JoinInfoParts join the two composite parts around the separator resolved
 * from index 990, and JoinInfoParts also appends the cached fallback.
 */
using System;
using System.Management;
using System.Runtime.CompilerServices;
using Licensing.Verification;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        /// <summary>
        /// Computes the identity once and caches it. On later calls the cached text is returned
        /// without touching ResolveBaseboardValue or WMI.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string QueryManagementIdentity()
        {
            if (!cachedIdentityLoaded)
            {
                try
                {
                    // A value from ResolveBaseboardValue takes precedence; WMI is only queried when
                    // that value has length zero.
                    string identity = (string)ResolveBaseboardValue();
                    if (GetStringLength(identity) == 0)
                    {
                        identity = String.Empty;
                        // The class to enumerate is resolved from index 1492. Its instances are
                        // visited in the order the enumerator yields them.
                        ManagementClass managementClass = new ManagementClass((string)ResolveObject(1492));
                        ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
                        ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                        try
                        {
                            while (MoveNextObject(enumerator))
                            {
                                ManagementObject managementObject = (ManagementObject)GetCurrentObject(enumerator);
                                // The check sits at the top of the loop, so the first matching
                                // object decides the identity. The loop then advances one more
                                // object before it stops.
                                if (identity != String.Empty)
                                {
                                    break;
                                }
                                try
                                {
                                    // An object qualifies only if the property named by index 1562
                                    // exists and is true, and the property named by index 1584 has
                                    // non-empty text. If the first property holds a non-bool
                                    // value, the cast throws, the empty catch swallows it, and the
                                    // object is skipped.
                                    if (GetPropertyValueByName(managementObject, LicenseValidator.DecryptString(1562)) != null
                                        && (bool)GetPropertyValueByName(managementObject, ResolveObject(1562))
                                        && GetPropertyValueByName(managementObject, LicenseValidator.DecryptString(1584)) != null
                                        && GetStringLength(GetPropertyValueByName(managementObject, LicenseValidator.DecryptString(1584)).ToString()) > 0)
                                    {
                                        // The accepted text is upper-cased, and every occurrence
                                        // of the text resolved by index 1608 is then stripped out.
                                        identity = (string)ToUpperText(GetPropertyValueByName(managementObject, LicenseValidator.DecryptString(1584)).ToString());
                                        identity = (string)ReplaceText(identity, LicenseValidator.DecryptString(1608), "");
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        finally
                        {
                            if (enumerator != null)
                            {
                                DisposeObject(enumerator);
                            }
                        }
                    }
                    // If anything above throws, this assignment is skipped and cachedIdentity
                    // keeps whatever it held before.
                    cachedIdentity = identity;
                }
                catch
                {
                }
                // The flag is set even after a failure, so a failed lookup is not retried on later
                // calls.
                cachedIdentityLoaded = true;
            }
            if (cachedIdentity == String.Empty)
            {
                cachedIdentity = "";
            }
            return cachedIdentity;
        }

        /// <summary>
        /// Caches the first composite part, the separator from index 990 and the second composite
        /// part, joined with nothing else between them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildCompositeValue()
        {
            if (!cachedCompositeValueLoaded)
            {
                try
                {
                    // String.Concat treats a null argument as empty, so a null part shortens the
                    // result instead of failing. An exception from either resolver leaves the
                    // cache unchanged.
                    cachedCompositeValue = String.Concat((string)ResolveCompositeFirstPart(), (string)ResolveObject(990), (string)ResolveCompositeSecondPart());
                }
                catch
                {
                }
                // Set whether or not the concatenation succeeded, so the value is built at most
                // once.
                cachedCompositeValueLoaded = true;
            }
            if (AreStringsEqual(cachedCompositeValue, String.Empty))
            {
                cachedCompositeValue = "";
            }
            return cachedCompositeValue;
        }

        /// <summary>
        /// Caches a longer form of the composite value that also ends with the fallback property.
        /// It is built at most once, like BuildCompositeValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string JoinInfoParts()
        {
            if (!cachedJoinedInfoPartsLoaded)
            {
                try
                {
                    // The order is first part, separator, second part, separator, fallback. The
                    // first three entries match BuildCompositeValue, so this value begins with the
                    // same text.
                    cachedJoinedInfoParts = (string)ConcatStringArray(new string[]
                    {
                        (string)ResolveCompositeFirstPart(),
                        (string)ResolveObject(990),
                        (string)ResolveCompositeSecondPart(),
                        (string)ResolveObject(990),
                        GetFallbackValue()
                    });
                }
                catch
                {
                }
                cachedJoinedInfoPartsLoaded = true;
            }
            if (AreStringsEqual(cachedJoinedInfoParts, String.Empty))
            {
                cachedJoinedInfoParts = "";
            }
            return cachedJoinedInfoParts;
        }

        /// <summary>
        /// There is no try block here. If ResolveQueriedFirstProperty throws, the flag stays false
        /// and the next call tries again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetLazyValue()
        {
            if (!cachedQueriedFirstPropertyLoaded)
            {
                cachedQueriedFirstProperty = (string)ResolveQueriedFirstProperty();
                cachedQueriedFirstPropertyLoaded = true;
            }
            return cachedQueriedFirstProperty;
        }

        /// <summary>
        /// Returns the first non-empty value of the property named by index 1614 among instances of
        /// the class from index 860. It returns an empty string when no instance has one or when
        /// the query itself fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string QueryFirstPropertyValue()
        {
            string result;
            try
            {
                string text = String.Empty;
                ManagementClass managementClass = new ManagementClass((string)ResolveObject(860));
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                try
                {
                    while (MoveNextObject(enumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        try
                        {
                            // The property must exist and its value must be non-null before
                            // ToString is called. The empty-text test keeps a found value from
                            // being overwritten.
                            if (GetPropertyByName(GetProperties(managementObject), LicenseValidator.DecryptString(1614)) != null
                                && ((PropertyData)GetPropertyByName(GetProperties(managementObject), ResolveObject(1614))).Value != null
                                && AreStringsEqual(text, String.Empty))
                            {
                                text = GetPropertyValue(((PropertyDataCollection)GetProperties(managementObject))[(string)ResolveObject(1614)]).ToString();
                                // A non-empty value ends the scan at once.
                                if (GetStringLength(text) != 0)
                                {
                                    break;
                                }
                                // A value whose text is empty is discarded, and the scan moves on
                                // to the next instance.
                                text = String.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeObject(enumerator);
                    }
                }
                if (AreStringsEqual(text, String.Empty))
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                // A failure to create the class, fetch its instances or enumerate them gives an
                // empty result instead of an exception.
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Caches the result of ResolveFoundPropertyValue. As in GetLazyValue, an exception leaves
        /// the flag unset, so the next call repeats the lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ResolveCachedText()
        {
            if (!cachedFoundPropertyValueLoaded)
            {
                cachedFoundPropertyValue = (string)ResolveFoundPropertyValue();
                cachedFoundPropertyValueLoaded = true;
            }
            return cachedFoundPropertyValue;
        }

        /// <summary>
        /// Uses the same scan as QueryFirstPropertyValue over the class from index 860, but reads
        /// the property named by index 776.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindPropertyValue()
        {
            string result;
            try
            {
                string text = String.Empty;
                ManagementClass managementClass = new ManagementClass(LicenseValidator.DecryptString(860));
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                try
                {
                    while (MoveNextObject(enumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)GetCurrentObject(enumerator);
                        try
                        {
                            // The empty-text test comes first, so instances after a match are not
                            // inspected. An indexer lookup of a missing property throws, and the
                            // catch below skips that instance.
                            if (AreStringsEqual(text, String.Empty)
                                && managementObject.Properties[LicenseValidator.DecryptString(776)] != null
                                && GetPropertyValue(GetPropertyByName(GetProperties(managementObject), ResolveObject(776))) != null)
                            {
                                text = ((PropertyData)GetPropertyByName(GetProperties(managementObject), ResolveObject(776))).Value.ToString();
                                if (GetStringLength(text) != 0)
                                {
                                    break;
                                }
                                text = String.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        ((IDisposable)enumerator).Dispose();
                    }
                }
                if (AreStringsEqual(text, String.Empty))
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// QueryPropertyFallback turns any exception into an empty string, so this flag is set on
        /// the first call. An empty fallback is cached and never queried again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFallbackValue()
        {
            if (!cachedPropertyFallbackLoaded)
            {
                cachedPropertyFallback = QueryPropertyFallback();
                cachedPropertyFallbackLoaded = true;
            }
            return cachedPropertyFallback;
        }

        /// <summary>
        /// Uses the same first-non-empty scan over the class from index 860 for the property named
        /// by index 1308. Its result feeds the last slot of JoinInfoParts through GetFallbackValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string QueryPropertyFallback()
        {
            string result;
            try
            {
                string text = String.Empty;
                ManagementClass managementClass = new ManagementClass((string)ResolveObject(860));
                ManagementObjectCollection managementObjectCollection = (ManagementObjectCollection)GetInstances(managementClass);
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = (ManagementObjectCollection.ManagementObjectEnumerator)GetObjectEnumerator(managementObjectCollection);
                try
                {
                    while (MoveNextObject(enumerator))
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        try
                        {
                            if (AreStringsEqual(text, String.Empty)
                                && GetPropertyByName(managementObject.Properties, ResolveObject(1308)) != null
                                && GetPropertyValue(GetPropertyByName(GetProperties(managementObject), ResolveObject(1308))) != null)
                            {
                                text = ((PropertyData)GetPropertyByName(GetProperties(managementObject), LicenseValidator.DecryptString(1308))).Value.ToString();
                                // This check calls the Length property directly instead of
                                // GetStringLength, but it has the same effect: only a non-empty
                                // value stops the scan.
                                if (text.Length != 0)
                                {
                                    break;
                                }
                                text = String.Empty;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        DisposeObject(enumerator);
                    }
                }
                if (AreStringsEqual(text, String.Empty))
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }
    }
}
