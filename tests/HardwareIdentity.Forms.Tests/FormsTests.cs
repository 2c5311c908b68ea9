using System.Drawing;
using System.Windows.Forms;
using MessageBoxDialog;
using Xunit;

// The forms need a display: the README's test command runs under xvfb-run.
public class FormsTests
{
    [Fact]
    public void MessageBoxFormShowsItsCaptionTextAndGradient()
    {
        using (var box = new MessageBoxForm())
        {
            box.MessageBoxCaption = "Caption";
            box.Snag_Text = "Text";
            box.Gradient_Begin = Color.Red;
            box.MessageBoxGradientEnd = Color.Blue;
            box.Show();
            Application.DoEvents();
            Assert.Equal("Caption", box.Snag_Caption);
            Assert.Equal("Text", box.MessageBoxText);
            Assert.Equal(Color.Red, box.MessageBoxGradientBegin);
            Assert.Equal(Color.Blue, box.Gradient_End);
            Assert.True(box.Visible);
            box.Close();
        }
    }

    [Fact]
    public void ProgressFormOpensWithItsBar()
    {
        using (var progress = new ProgressForm())
        {
            progress.Show();
            Application.DoEvents();
            Assert.True(progress.Visible);
            Assert.Equal(65, progress.progressBar1.Value);
            Assert.Same(progress.progressBar1, progress.Controls[0]);
            progress.Close();
        }
    }
}
