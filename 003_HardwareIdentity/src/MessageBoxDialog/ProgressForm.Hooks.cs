using System.Windows.Forms;

namespace MessageBoxDialog
{
    internal partial class ProgressForm
    {
        /// <summary>
        /// The protection tool's per-form hook; InitializeComponent sets the form up after it.
        /// </summary>
        private static void ApplyFormDefaults(Form form)
        {
        }
    }
}
