using System.Collections;
using System.Drawing;
using System.Text;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        internal partial class ColorCodec
        {
            /// <summary>
            /// The key's bytes as Crc32.ComputeAsciiHash hashes them.
            /// </summary>
            internal static object ConvertToBytes(object text)
            {
                return Encoding.ASCII.GetBytes((string)text);
            }

            internal static Color MakeColor(byte red, byte green, byte blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            internal static void DrawIcon(Graphics graphics, Icon icon, int x, int y)
            {
                graphics.DrawIcon(icon, x, y);
            }

            internal static bool ListContains(ArrayList list, object item)
            {
                return list.Contains(item);
            }

            /// <summary>
            /// The licence data the checks compare with is not part of this source, so it is
            /// prepared once and empty: every check that a flag turns on refuses.
            /// </summary>
            internal static void RunPendingStep()
            {
                if (IsInitialized)
                {
                    return;
                }
                ExpectedPrefix = "";
                ExpectedMiddle = "";
                BlockedSegments = new ArrayList();
                BlockedLastSegments = new ArrayList();
                IsInitialized = true;
            }
        }
    }
}
