/*
 * Exposes a Hashtable of string values through a read-only string indexer.
 */
using System.Collections;

namespace HardwareIdentity
{
internal sealed partial class IniFile
{
internal sealed class LookupTable
{
#region Variables
private Hashtable entries = null;
#endregion

#region Properties
/// <summary>
/// Hashtable returns null for an absent key, so a missing key gives null instead of throwing.
/// </summary>
public string this[string key] { get { return (string)entries[key]; } }
#endregion
}
}
}
