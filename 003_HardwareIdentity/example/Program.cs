using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using HardwareIdentity;
using MessageBoxDialog;

// Uses the library once per job family and prints what it got. Where the library fails on this
// machine (the built-in keys and formats are hidden strings, WMI is not served by Mono), the
// failure is printed too.
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // One string holds a comment line, a section and a key with an inline comment.
        var document = new IniFile.Document(new StringReader("; settings\n[main]\nname = example ; who\n"), IniFile.ReaderOptions.Trimmed);
        // These casts assume the first item is a section whose first entry is an IniEntry. They
        // sit outside Try, so another layout ends the run.
        var section = (IniFile.ReportNode)document.GetBuffer().GetAt(0);
        var entry = (IniFile.IniEntry)section.GetEntry(0);
        Console.WriteLine("INI read: [" + section.Name + "] " + entry.Name + " = " + entry.Value);

        var sections = new IniFile.Document();
        sections.GetBuffer().Add(new IniFile.ReportNode("main", "comment"));
        Try("INI written, a section", () => Render(sections));
        Try("INI written, with keys", () => Render(document));

        // The key b is added before a, so the printed order shows whether insertion order is kept.
        var table = new IniFile.OrderedHashtable { ["b"] = 1, ["a"] = 2 };
        Console.WriteLine("OrderedHashtable keys: " + string.Join(",", table.Keys.Cast<object>()));

        IniFile.Crc32.FeedPolynomial();
        // "123456789" is the usual CRC-32 check input, so the printed bytes can be compared with
        // the published check value.
        Console.WriteLine("CRC-32 of 123456789: " + BitConverter.ToString(IniFile.Crc32.ComputeAsciiHash("123456789")));

        Console.WriteLine("SHA-256 text: " + IniFile.ComputeSha256Text("example"));

        Try("AES, built-in key", () => BitConverter.ToString(new IniFile().EncryptBytes(Encoding.ASCII.GetBytes("example"), false)));
        // 32 key bytes select AES-256, and 16 bytes are one block of IV. The same pair encrypts
        // here and decrypts below, so the text should come back unchanged.
        byte[] key = new byte[32], iv = new byte[16];
        // 7 is the length of "example". With the default PKCS7 padding this gives one 16-byte
        // block.
        byte[] encrypted = Aes.Create().CreateEncryptor(key, iv).TransformFinalBlock(Encoding.ASCII.GetBytes("example"), 0, 7);
        Try("AES, caller's key and IV", () => Encoding.ASCII.GetString(new IniFile().DecryptBytesWithKey(encrypted, iv, key)));

        Try("BytesToHex", () => IniFile.BytesToHex(new byte[] { 1, 255 }));
        Try("EncodeDate", () => IniFile.EncodeDate(new DateTime(2026, 12, 14)));

        Try("Hardware report", () => IniFile.CollectSystemInfo().GetBuffer().Count + " sections");
        Try("Lookup key", () => IniFile.ComposeLookupKey(false, true, false, false));
        Try("Check digits", () => IniFile.BuildCheckDigitText(false, false, false, false));
        Try("Licence key check", () => IniFile.ColorCodec.IsValidKey("AAAA-BBBB-CCCC-DDDD", true, true, true, true).ToString());

        var encoder = new IniFile.ByteEncoder(new RSACryptoServiceProvider());
        encoder.ImportKey("");
        Console.WriteLine("RSA key material: " + encoder.ExportKeyString().Substring(0, 60) + "...");

        Console.WriteLine("ColorToHex: " + IniFile.ColorCodec.ColorToHex(Color.FromArgb(10, 20, 30)) + ", HexToColor: " + IniFile.ColorCodec.HexToColor("010020030"));

        using (var progress = new ProgressForm())
        {
            progress.Show();
            // No message loop runs yet, so DoEvents lets the form handle its pending messages
            // before the value is read.
            Application.DoEvents();
            Console.WriteLine("ProgressForm: shown at " + progress.progressBar1.Value + "%");
        }
        using (var box = new MessageBoxForm { MessageBoxCaption = "Example", MessageBoxText = "The library works. Press the button to finish." })
        {
            // ShowDialog blocks until the box is closed, so the program waits for the button.
            box.ShowDialog();
            Console.WriteLine("MessageBoxForm: closed");
        }
    }

    private static string Render(IniFile.Document document)
    {
        var writer = new StringWriter();
        document.Render(writer);
        return writer.ToString();
    }

    /// <summary>
    /// A failing call prints the exception type and message, and the run goes on with the next
    /// call.
    /// </summary>
    private static void Try(string what, Func<string> job)
    {
        try
        {
            Console.WriteLine(what + ": " + job());
        }
        catch (Exception e)
        {
            Console.WriteLine(what + ": " + e.GetType().Name + ": " + e.Message);
        }
    }
}
