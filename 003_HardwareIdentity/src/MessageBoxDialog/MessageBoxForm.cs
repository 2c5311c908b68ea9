/*
 * Shows a fixed-size, always-on-top message window made of a caption label, a body label and one
 * closing button, all placed on a panel that paints its own colour gradient. The string and colour
 * properties are paired aliases: each pair reads and writes the same label text or the same panel
 * colour. The panel's setters store a value and invalidate, so OnPaint redraws from the stored
 * fields on the next paint. The controls exist only after InitializeComponent has run in the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Licensing.Verification;

namespace MessageBoxDialog
{
    partial class MessageBoxForm : Form
    {
        private Container components;

        private MessageBoxForm.GradientPanel panel1;
        private Button button1;
        private Label label1;
        private Label label2;

        /// <summary>
        /// Reads and writes label1 directly, so it throws until InitializeComponent has created the
        /// label. MessageBoxCaption does exactly the same.
        /// </summary>
        public string Snag_Caption
        {
            get
            {
                return label1.Text;
            }
            set
            {
                label1.Text = value;
            }
        }
        public string MessageBoxCaption
        {
            get
            {
                return label1.Text;
            }
            set
            {
                label1.Text = value;
            }
        }
        /// <summary>
        /// Same label as MessageBoxText. Assigning either one replaces the body text shown by the
        /// other.
        /// </summary>
        public string Snag_Text
        {
            get
            {
                return label2.Text;
            }
            set
            {
                label2.Text = value;
            }
        }
        public string MessageBoxText
        {
            get
            {
                return label2.Text;
            }
            set
            {
                label2.Text = value;
            }
        }
        /// <summary>
        /// Alias of MessageBoxGradientBegin. Setting it goes through the panel setter, which
        /// invalidates the panel so the new colour shows on the next paint.
        /// </summary>
        public Color Gradient_Begin
        {
            get
            {
                return panel1.GetGradientBegin();
            }
            set
            {
                panel1.SetGradientBegin(value);
            }
        }
        public Color MessageBoxGradientBegin
        {
            get
            {
                return panel1.GetGradientBegin();
            }
            set
            {
                panel1.SetGradientBegin(value);
            }
        }
        public Color MessageBoxGradientEnd
        {
            get
            {
                return panel1.GetGradientEnd();
            }
            set
            {
                panel1.SetGradientEndColor(value);
            }
        }
        public Color Gradient_End
        {
            get
            {
                return panel1.GetGradientEnd();
            }
            set
            {
                panel1.SetGradientEndColor(value);
            }
        }

        /// <summary>
        /// ApplyFormDefaults runs before InitializeComponent, so any form property that both of
        /// them set ends with InitializeComponent's value.
        /// </summary>
        public MessageBoxForm()
        {
            Bootstrap.Bootstrapper.DoNothing();
            ApplyFormDefaults(this);
            InitializeComponent();
        }
        /// <summary>
        /// The components container is disposed only on an explicit dispose and only when it
        /// exists. base.Dispose runs in every case, so the child controls are released either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the layout inside a 282x154 client area. The panel docks to fill the form and
        /// paints white to (157,211,252). Because reverse is false, the Horizontal mode is used and
        /// the diagonal flag has no effect. The button sits at (200,127) and is anchored to the
        /// bottom right, and clicking it closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new MessageBoxForm.GradientPanel();
            label2 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            button1 = new System.Windows.Forms.Button();
            panel1.SuspendLayout();
            SuspendLayout();
            panel1.SetGradientBegin(Color.White);
            panel1.Controls.Add(label2);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(button1);
            panel1.SetReverseGradient(false);
            panel1.SetDiagonalGradient(true);
            panel1.Dock = DockStyle.Fill;
            panel1.SetGradientEndColor(Color.FromArgb(157, 211, 252));
            panel1.SetHorizontalGradient(true);
            panel1.SetGradientEnabled(true);
            panel1.Location = new Point(0, 0);
            panel1.Name = LicenseValidator.DecryptString(14042);
            panel1.SetSigmaBell(false);
            panel1.Size = new Size(282, 154);
            panel1.TabIndex = 0;
            label2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            label2.BackColor = Color.Transparent;
            label2.Location = new Point(8, 32);
            label2.Name = LicenseValidator.DecryptString(14058);
            label2.Size = new Size(268, 88);
            label2.TabIndex = 2;
            label2.Text = LicenseValidator.DecryptString(14074);
            label1.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            label1.BackColor = Color.Transparent;
            label1.Font = new Font(LicenseValidator.DecryptString(14240), 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            label1.Location = new Point(0, 8);
            label1.Name = LicenseValidator.DecryptString(14284);
            label1.Size = new Size(280, 16);
            label1.TabIndex = 1;
            label1.Text = LicenseValidator.DecryptString(14300);
            label1.TextAlign = ContentAlignment.TopCenter;
            button1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
            button1.BackColor = SystemColors.Control;
            button1.Location = new Point(200, 127);
            button1.Name = LicenseValidator.DecryptString(14346);
            button1.Size = new Size(75, 20);
            button1.TabIndex = 0;
            button1.Text = LicenseValidator.DecryptString(14364);
            button1.UseVisualStyleBackColor = false;
            button1.Click += new EventHandler(button1_Click);
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(282, 154);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = LicenseValidator.DecryptString(14372);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The type initializer runs once, before the first instance is constructed, so this call
        /// always precedes the constructor's work.
        /// </summary>
        static MessageBoxForm()
        {
            EmbeddedResources.EmbeddedAssemblyLoader.Initialize();
        }
        internal partial class GradientPanel : Panel
        {
            private Color gradientBegin;

            private Color gradientEnd;

            /// <summary>
            /// Selects Horizontal when true and Vertical when false. OnPaint ignores this flag
            /// whenever reverseGradient is set.
            /// </summary>
            private bool horizontalGradient;

            /// <summary>
            /// When false, OnPaint swaps the begin and end colours instead of painting a solid
            /// fill.
            /// </summary>
            private bool gradientEnabled;

            /// <summary>
            /// When true, OnPaint replaces the horizontal or vertical mode with a diagonal one.
            /// </summary>
            private bool reverseGradient;

            /// <summary>
            /// OnPaint reads this only when reverseGradient is true. True gives ForwardDiagonal and
            /// false gives BackwardDiagonal.
            /// </summary>
            private bool diagonalGradient;

            private bool sigmaBell;

            public Color GetGradientBegin()
            {
                return gradientBegin;
            }
            /// <summary>
            /// Each setter stores its value and calls Invalidate, so the change appears on the next
            /// paint rather than immediately.
            /// </summary>
            public void SetGradientBegin(Color value)
            {
                gradientBegin = value;
                Invalidate();
            }
            public bool GetSigmaBell()
            {
                return sigmaBell;
            }
            public void SetSigmaBell(bool value)
            {
                sigmaBell = value;
                Invalidate();
            }
            public bool GetHorizontalGradient()
            {
                return horizontalGradient;
            }
            public void SetHorizontalGradient(bool value)
            {
                horizontalGradient = value;
                Invalidate();
            }
            public bool GetReverseGradient()
            {
                return reverseGradient;
            }
            public void SetReverseGradient(bool value)
            {
                reverseGradient = value;
                Invalidate();
            }
            public bool GetDiagonalGradient()
            {
                return diagonalGradient;
            }
            public void SetDiagonalGradient(bool value)
            {
                diagonalGradient = value;
                Invalidate();
            }
            public bool GetGradientEnabled()
            {
                return gradientEnabled;
            }
            public void SetGradientEnabled(bool value)
            {
                gradientEnabled = value;
                Invalidate();
            }
            public Color GetGradientEnd()
            {
                return gradientEnd;
            }
            public void SetGradientEndColor(Color value)
            {
                gradientEnd = value;
                Invalidate();
            }
            /// <summary>
            /// UserPaint, AllPaintingInWmPaint and DoubleBuffer make OnPaint draw the whole surface
            /// off-screen. ResizeRedraw repaints the whole panel on every resize instead of only
            /// the newly exposed strip. The colour defaults set here are later overwritten by the
            /// form's InitializeComponent.
            /// </summary>
            public GradientPanel()
            {
                Bootstrap.Bootstrapper.DoNothing();
                PreparePanel(this);
                SetStyle(ControlStyles.ResizeRedraw, true);
                SetStyle(ControlStyles.DoubleBuffer, true);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.ContainerControl, true);
                gradientBegin = SystemColors.ActiveCaption;
                gradientEnd = SystemColors.Control;
                horizontalGradient = true;
                gradientEnabled = true;
                reverseGradient = false;
                sigmaBell = false;
                diagonalGradient = true;
            }
            /// <summary>
            /// Example: Horizontal mode on a 282-wide panel fills white at x=0, blending to light
            /// blue at x=282.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Color color = gradientBegin;
                Color color2 = gradientEnd;
                LinearGradientMode linearGradientMode;
                if (horizontalGradient)
                {
                    linearGradientMode = LinearGradientMode.Horizontal;
                }
                else
                {
                    linearGradientMode = LinearGradientMode.Vertical;
                }
                if (!gradientEnabled)
                {
                    color = gradientEnd;
                    color2 = gradientBegin;
                }
                if (reverseGradient)
                {
                    linearGradientMode = diagonalGradient ? LinearGradientMode.ForwardDiagonal : LinearGradientMode.BackwardDiagonal;
                }
                // The mode and colours are chosen first. A zero-size rectangle would make the
                // LinearGradientBrush constructor throw, so painting stops here instead.
                if (Width <= 0 || Height <= 0)
                {
                    return;
                }
                Rectangle rectangle = new Rectangle(0, 0, Width, Height);
                using (LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rectangle, color, color2, linearGradientMode))
                {
                    if (sigmaBell)
                    {
                        // Moves the end colour's peak to 70% of the gradient's length, falling
                        // back toward the begin colour on both sides. On the 282-wide form this
                        // peak lands near x=197.
                        linearGradientBrush.SetSigmaBellShape(0.7f);
                    }
                    e.Graphics.FillRectangle(linearGradientBrush, rectangle);
                }
            }
            /// <summary>
            /// Runs once before the first GradientPanel is created, matching the form's own type
            /// initializer.
            /// </summary>
            static GradientPanel()
            {
                EmbeddedResources.EmbeddedAssemblyLoader.Initialize();
            }
        }
    }
}
