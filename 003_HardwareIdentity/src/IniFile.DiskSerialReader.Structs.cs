using System.Runtime.InteropServices;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        internal partial class DiskSerialReader
        {
            /// <summary>
            /// The storage property query that DeviceIoControl takes: the device property, as a
            /// standard query.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct QueryBuffer
            {
                public int PropertyId;
                public int QueryMode;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
                public byte[] AdditionalParameters;
            }

            /// <summary>
            /// The head of the device descriptor that DeviceIoControl fills; the offsets count
            /// from the start of the buffer, 0 where the device gives no such string.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct DescriptorHeader
            {
                public uint Version;
                public uint Size;
                public byte DeviceType;
                public byte DeviceTypeModifier;
                public byte RemovableMedia;
                public byte CommandQueueing;
                public uint VendorIdOffset;
                public uint ProductIdOffset;
                public uint ProductRevisionOffset;
                public uint SerialNumberOffset;
            }
        }
    }
}
