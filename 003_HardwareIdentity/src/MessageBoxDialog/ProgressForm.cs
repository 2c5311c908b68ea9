/*
 * Builds a small topmost tool window, centered on screen, whose whole client area is a progress
 * bar preset to 65. The static constructor calls EmbeddedAssemblyLoader.Initialize before any
 * instance exists. Each instance constructor then calls Bootstrapper.DoNothing and
 * ApplyFormDefaults before InitializeComponent lays out the form.
 */
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Bootstrap;
using EmbeddedResources;
using Licensing.Verification;

namespace MessageBoxDialog
{
    internal partial class ProgressForm : Form
    {
        private Container components;
        public ProgressBar progressBar1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressForm()
        {
            Bootstrapper.DoNothing();
            ApplyFormDefaults(this);
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose call, and skipped when it is
            // null.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            ResourceManager resources = new ResourceManager(typeof(ProgressForm));
            progressBar1 = new ProgressBar();
            SuspendLayout();
            progressBar1.Dock = DockStyle.Fill;
            progressBar1.Location = new Point(0, 0);
            progressBar1.Name = LicenseValidator.DecryptString(13940);
            progressBar1.Size = new Size(123, 10);
            progressBar1.TabIndex = 0;
            progressBar1.Value = 65;
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(123, 10);
            Controls.Add(progressBar1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (Icon)resources.GetObject(LicenseValidator.DecryptString(13968));
            Name = LicenseValidator.DecryptString(13992);
            StartPosition = FormStartPosition.CenterScreen;
            Text = LicenseValidator.DecryptString(14018);
            TopMost = true;
            ResumeLayout(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProgressForm()
        {
            EmbeddedAssemblyLoader.Initialize();
        }
    }
}
