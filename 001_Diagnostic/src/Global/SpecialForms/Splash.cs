using System;
using System.Windows.Forms;
using MessageBoxDialog;

namespace Global.SpecialForms
{
    /// <summary>
    /// The small progress window, shown with a text while the caller works on the UI thread and
    /// closed on Dispose.
    /// </summary>
    internal sealed class Splash : IDisposable
    {
        private readonly ProgressForm form = new ProgressForm();

        /// <param name="marquee">The work's length is unknown: the bar runs without a value.</param>
        public Splash(string text, bool marquee)
        {
            form.Text = text;
            if (marquee)
                form.progressBar1.Style = ProgressBarStyle.Marquee;
            form.Show();
            form.Refresh();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }
    }
}
