using System;
using System.Collections;
using System.IO;
using System.Linq;
using HardwareIdentity;
using Xunit;

public class IniReadTests
{
    private static IniFile.Document Read(string text, IniFile.ReaderOptions options = IniFile.ReaderOptions.None)
        => new IniFile.Document(new StringReader(text), options);

    private static IniFile.ReportNode Section(IniFile.Document document, int index)
        => (IniFile.ReportNode)document.GetBuffer().GetAt(index);

    private static IniFile.IniEntry Entry(IniFile.Document document, int section, int index)
        => (IniFile.IniEntry)Section(document, section).GetEntry(index);

    [Fact]
    public void ReadsSectionsKeysAndComments()
    {
        IniFile.Document document = Read("; top\n[main] ; first\nname=value;note\n\n;inside\n[other]\nx=1\n");
        Assert.Equal(2, document.GetBuffer().Count);
        Assert.Equal("main", Section(document, 0).Name);
        Assert.Equal(" first", Section(document, 0).GetComment());
        IniFile.IniEntry key = Entry(document, 0, 0);
        Assert.Equal(IniFile.EntryKind.KeyValue, key.Kind);
        Assert.Equal(new[] { "name", "value", "note" }, new[] { key.Name, key.Value, key.Comment });
        Assert.Equal(IniFile.EntryKind.Comment, Entry(document, 0, 1).Kind);
        Assert.Equal("inside", Entry(document, 0, 1).Comment);
        Assert.Equal("1", Entry(document, 1, 0).Value);
    }

    [Fact]
    public void RepeatedSectionReplacesTheEarlierOneAtTheEnd()
    {
        IniFile.Document document = Read("[a]\nk=1\n[b]\n[a]\nk=2\n");
        Assert.Equal(2, document.GetBuffer().Count);
        Assert.Equal("b", Section(document, 0).Name);
        Assert.Equal(1, Section(document, 1).GetEntryCount());
        Assert.Equal("2", Entry(document, 1, 0).Value);
    }

    [Fact]
    public void ColonOptionMakesTheColonTheOnlySeparatorAndDropsComments()
    {
        IniFile.Document document = Read("; gone\n[s]\nurl: a=b;c\n", IniFile.ReaderOptions.ColonSeparated);
        Assert.Equal(1, Section(document, 0).GetEntryCount());
        Assert.Equal("url", Entry(document, 0, 0).Name);
        Assert.Equal(" a=b;c", Entry(document, 0, 0).Value);
        Assert.Throws<IniFile.IniParseException>(() => Read("[s]\nkey=value\n", IniFile.ReaderOptions.ColonSeparated));
    }

    [Fact]
    public void TrimmedOptionTrimsNamesAndValuesAndDropsComments()
    {
        IniFile.Document document = Read("[ s ]\n  key  =  some value  \n; gone\n", IniFile.ReaderOptions.Trimmed);
        Assert.Equal("s", Section(document, 0).Name);
        Assert.Equal(1, Section(document, 0).GetEntryCount());
        Assert.Equal("key", Entry(document, 0, 0).Name);
        Assert.Equal("some value", Entry(document, 0, 0).Value);
        Assert.Equal("key ", Entry(Read("[s]\n key = v\n"), 0, 0).Name);
    }

    [Theory]
    [InlineData("[open\n")]
    [InlineData("[s]\nno separator\n")]
    [InlineData("[s]\n=value\n")]
    [InlineData("k=v\n[s]\n")]
    public void MalformedLineThrows(string text)
    {
        Assert.Throws<IniFile.IniParseException>(() => Read(text));
    }

    [Fact]
    public void ReadLineStopsAtKeysAndAtTheNextSection()
    {
        var reader = new IniFile.IniReader(new StringReader("; c\n[s]\n; inside\nk=v\n[t]\n"));
        Assert.True(reader.TryReadEntry());
        Assert.Equal("s", reader.Name);
        Assert.True(reader.TryReadLine());
        Assert.Equal("k", reader.Name);
        Assert.False(reader.TryReadLine());
        Assert.Equal(IniFile.EntryKind.Section, reader.CurrentKind);
    }

    [Fact]
    public void ReaderKeepsLineAndColumnAndStopsAtTheEnd()
    {
        var reader = new IniFile.IniReader(new StringReader("[s]\n  k=v\n"));
        Assert.True(reader.TryReadKeyValue());
        Assert.True(reader.TryReadKeyValue());
        Assert.Equal(2, reader.Line);
        Assert.Equal(3, reader.Column);
        Assert.False(reader.TryReadKeyValue());
        Assert.Equal(IniFile.ReadState.EndOfFile, reader.TokenType);
    }
}

public class IniWriteTests
{
    private static IniFile.Document Sections()
        => new IniFile.Document(new StringReader("; header\n[a] ; note\n;inside\n[b]\n"));

    [Fact]
    public void RenderWritesCommentsAndSectionsInOrder()
    {
        // The brackets, spacing and line break are hidden strings, empty here.
        var writer = new StringWriter();
        Sections().Render(writer);
        Assert.Equal("; header" + "a; note" + ";inside" + "b", writer.ToString());
    }

    [Fact]
    public void ExportToFileWritesWhatRenderWrites()
    {
        string path = Path.GetTempFileName();
        Sections().ExportToFile(path);
        Assert.Equal("; headera; note;insideb", File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void KeyLinesFailWhileTheLineBreakToStripIsHidden()
    {
        var document = new IniFile.Document(new StringReader("[a]\nk=v\n"));
        Assert.Throws<ArgumentException>(() => document.Render(new StringWriter()));
    }

    [Fact]
    public void KeysNeedASectionAndAClosedWriterRefusesWrites()
    {
        var writer = new IniFile.IniWriter(new StringWriter());
        writer.WriteComment("c");
        Assert.Throws<InvalidOperationException>(() => writer.WriteKeyValue("k", "v"));
        writer.Close();
        Assert.Throws<InvalidOperationException>(() => writer.WriteSection("s"));
    }
}

public class OrderedHashtableTests
{
    [Fact]
    public void KeepsInsertionOrderThroughReplaceAndRemove()
    {
        var table = new IniFile.OrderedHashtable();
        table.Add("c", 1);
        table.Add("a", 2);
        table["b"] = 3;
        table["c"] = 4;
        table.Remove("a");
        Assert.Equal(new object[] { "c", "b" }, table.Keys.Cast<object>());
        Assert.Equal(new object[] { 4, 3 }, table.Values.Cast<object>());
        var seen = new ArrayList();
        IDictionaryEnumerator entries = table.GetEnumerator();
        while (entries.MoveNext())
            seen.Add(entries.Key + "=" + entries.Value);
        Assert.Equal(new object[] { "c=4", "b=3" }, seen.ToArray());
        var copy = new DictionaryEntry[2];
        table.CopyTo(copy, 0);
        Assert.Equal("b", copy[1].Key);
        Assert.True(table.Contains("b"));
        Assert.False(table.Contains("a"));
    }

    [Fact]
    public void RejectsADuplicateAddAndClearsBothStores()
    {
        var table = new IniFile.OrderedHashtable { ["k"] = 1 };
        Assert.Throws<ArgumentException>(() => table.Add("k", 2));
        Assert.Equal(1, table.GetValueAt(0));
        table.Clear();
        Assert.Empty(table.Keys);
        Assert.Null(table["k"]);
        Assert.Equal(-1, table.IndexOfKey("k"));
    }
}
