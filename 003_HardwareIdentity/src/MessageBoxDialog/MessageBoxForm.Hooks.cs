using System.Windows.Forms;

namespace MessageBoxDialog
{
    partial class MessageBoxForm
    {
        /// <summary>
        /// The protection tool's per-form hook; the designer settings that follow decide the form.
        /// </summary>
        private static void ApplyFormDefaults(Form form)
        {
        }

        internal partial class GradientPanel
        {
            /// <summary>
            /// The protection tool's per-control hook; the constructor sets the panel up after it.
            /// </summary>
            private static void PreparePanel(Panel panel)
            {
            }
        }
    }
}
