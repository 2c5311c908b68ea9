using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Diagnostic.Bundle;
using Global.Config;
using Global.SpecialForms;

namespace Diagnostic
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms dialogs and Explorer launching need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            try
            {
                // Must run before the first form is created, or controls keep the classic look.
                Application.EnableVisualStyles();

                bool stacks;
                using (OptionsForm dlg = new OptionsForm())
                {
                    // Cancel, Esc or closing the window ends the tool without collecting anything.
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return;
                    // Read before the using block disposes the dialog.
                    stacks = dlg.IncludeStackTraces;
                }

                BundleResult result;
                // The splash covers only the build and is closed before Explorer or the error box
                // appears.
                using (new Splash("Analyzing. Wait ...", true))
                {
                    // report.zip goes next to the executable.
                    result = DiagnosticBundleBuilder.Build(new BundleRequest
                    {
                        OutputZipPath = Path.Combine(Application.StartupPath, "report.zip"),
                        BuildId = BuildInfo.BuildId,
                        IncludeEnvironment = true,
                        IncludeLogs = true,
                        IncludeTraces = true,
                        IncludeCounters = true,
                        IncludePerfetto = false,
                        IncludeMiniDumps = true,
                        IncludeLegacyExtras = true,
                        IncludeRecentRecordings = true,
                        RecordingsDirectory = DiagnosticPaths.RecordingsDirectory,
                        IncludeStackTraces = stacks
                    }, null);
                }

                if (result.Succeeded)
                {
                    try
                    {
                        // "/select," highlights the file instead of opening it, and the quotes
                        // keep paths with spaces whole. The report is already written, so a failed
                        // Explorer start is ignored.
                        Process.Start("explorer.exe", "/select, \"" + result.ZipPath + "\"");
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    MessageBox.Show("Error in archiving the diagnostics results" + Environment.NewLine + string.Join(Environment.NewLine, result.Errors),
                        "Diagnostic error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the dialog, is shown in full.
                MessageBox.Show(ex.ToString(), "Diagnostic error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
    }

    /// <summary>
    /// Dialog letting the user decide <b>before</b> the (possibly minutes-long) collection whether stack traces of the
    /// running CyneRex processes are included.
    /// </summary>
    internal sealed class OptionsForm : Form
    {
        private readonly CheckBox _stacks;

        public OptionsForm()
        {
            Text = "CyneRex Diagnostic";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(460, 150);
            Font = SystemFonts.MessageBoxFont;

            var info = new Label
            {
                AutoSize = false,
                Location = new Point(12, 12),
                Size = new Size(436, 50),
                Text = "The report collects the environment, logs, recorded execution traces, minidumps and settings of the CyneRex "
                     + "programs into report.zip."
            };

            // Unchecked by default, so suspending processes is opt-in.
            _stacks = new CheckBox
            {
                AutoSize = false,
                Location = new Point(12, 66),
                Size = new Size(436, 36),
                Checked = false,
                Text = "Also capture stack traces of running CyneRex processes (each process is suspended for a moment)"
            };

            var ok = new Button { Text = "Collect", DialogResult = DialogResult.OK, Location = new Point(272, 112), Size = new Size(85, 27) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(363, 112), Size = new Size(85, 27) };

            Controls.AddRange(new Control[] { info, _stacks, ok, cancel });
            // Enter starts collection and Esc cancels.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool IncludeStackTraces { get { return _stacks.Checked; } }
    }
}
