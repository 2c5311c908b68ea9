using System.Net.NetworkInformation;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        /// <summary>
        /// Base64 text is stored as it is; DecryptFromBase64 reads it back.
        /// </summary>
        private static string ConvertText(string text)
        {
            return text;
        }

        internal static class BaseboardReader
        {
            /// <summary>
            /// The physical address of the first network adapter that has one (loopback aside), upper case with no
            /// separators, or "" when there is none.
            /// </summary>
            public static string ReadValue()
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string address = adapter.GetPhysicalAddress().ToString();
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && address.Trim('0').Length > 0)
                    {
                        return address;
                    }
                }
                return "";
            }
        }
    }
}
