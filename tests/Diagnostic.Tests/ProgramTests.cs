using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Diagnostic;
using Xunit;

/// <summary>
/// Program.Main as a user runs it: the timer answers the dialog as the user would and closes any
/// message box, keeping its caption and text.
/// </summary>
public class ProgramTests
{
    private static readonly string Report = Path.Combine(Application.StartupPath, "report.zip");

    private static List<string> RunMain(Action<OptionsForm> answer)
    {
        string unused = DataFolder.Root;
        var boxes = new List<string>();
        using (var timer = new Timer { Interval = 200 })
        {
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is OptionsForm options)
                        answer(options);
                    else if (form.Modal)
                    {
                        boxes.Add(form.Text + ": " + string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)));
                        form.Close();
                    }
                }
            };
            timer.Start();
            Program.Main();
        }
        return boxes;
    }

    [Fact]
    public void CollectWritesTheReportNextToTheExecutable()
    {
        File.Delete(Report);
        Assert.Empty(RunMain(options => options.AcceptButton.PerformClick()));
        List<string> entries = DataFolder.Entries(Report);
        Assert.Contains("environment/environment.txt", entries);
        Assert.Contains("logs/old/app.1.log", entries);
        Assert.Contains("counters/counter.txt", entries);
        Assert.Contains("recordings/rec1.rec", entries);
        Assert.DoesNotContain("perfetto/", entries);
        Assert.DoesNotContain("stacks/", entries);
    }

    [Fact]
    public void TickedStackTracesAddTheirSection()
    {
        File.Delete(Report);
        RunMain(options =>
        {
            options.Controls.OfType<CheckBox>().Single().Checked = true;
            options.AcceptButton.PerformClick();
        });
        Assert.Contains("stacks/", DataFolder.Entries(Report));
    }

    [Fact]
    public void CancelEndsWithoutCollecting()
    {
        File.Delete(Report);
        Assert.Empty(RunMain(options => options.CancelButton.PerformClick()));
        Assert.False(File.Exists(Report));
    }

    [Fact]
    public void AReportThatCantBeWrittenShowsTheErrors()
    {
        File.Delete(Report);
        Directory.CreateDirectory(Report);
        try
        {
            // Mono paints the box's message itself: its caption is what can be read back.
            Assert.StartsWith("Diagnostic error:", RunMain(options => options.AcceptButton.PerformClick()).Single());
        }
        finally
        {
            Directory.Delete(Report);
        }
    }
}
