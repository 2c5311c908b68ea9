/*
 * Turns a parsed INI document into text and builds it from text. Render sends the document-level
 * comments, then each section and its entries, through an IniWriter, and ExportToFile wraps that
 * around a file stream. ParseLine pulls entries from an IniReader until it runs out, filling the
 * shared section buffer and the document-level comment list. CreateLineReader sets up that
 * reader's separator, trimming and comment settings. Parse errors surface as IniParseException,
 * whose message and serialized data carry a line and column only when a reader is attached.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace HardwareIdentity {
    internal sealed partial class IniFile {
        internal sealed partial class Document {
            /// <summary>
            /// Write the document structure to a TextWriter.
            /// </summary>
            /// <param name="textWriter">Target to write to.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Render(TextWriter textWriter) {
                IniWriter writer = new IniWriter(textWriter);
                // Document-level comments are written before any section, which matches how
                // ParseLine collects the comments that appear before the first header.
                foreach(string line in lines) writer.WriteComment(line);
                // Sections are written in buffer order, each header with its own comment and
                // followed by its entries in the order they were added.
                for(int si = 0; si < buffer.Count; si ++) {
                    ReportNode section = (ReportNode)buffer.GetAt(si);
                    writer.WriteSectionWithComment(section.Name, section.GetComment());
                    for(int ki = 0; ki < section.GetEntryCount(); ki ++) {
                        IniEntry entry = (IniEntry)section.GetEntry(ki);
                        // Only key-value and comment entries produce output; an entry of any other
                        // kind is skipped without an error.
                        switch(entry.Kind) {
                            case EntryKind.KeyValue:
                                writer.WriteKeyValueWithComment(entry.Name, entry.Value, entry.Comment);
                                break;
                            case EntryKind.Comment:
                                writer.WriteComment(entry.Comment);
                                break;
                        }
                    }
                }
                writer.Close();
            }

            /// <summary>
            /// Write the document structure to a file.
            /// </summary>
            /// <param name="fileName">The name of the file to write to.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ExportToFile(string fileName) {
                // The finally block closes the stream even if Render throws, so the file handle is
                // released on failure as well as on success.
                StreamWriter sw = new StreamWriter(fileName);
                try {
                    Render(sw);
                } finally {
                    sw.Close();
                }
            }

            /// <summary>
            /// Read all sections, keys and comments from the reader.
            /// A section that appears again replaces the earlier one.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ParseLine(IniReader reader) {
                reader.IsNewLine = false;
                // inSection decides where a comment goes: before the first header it belongs to
                // the document, and after one it belongs to the current section.
                bool inSection = false;
                ReportNode section = null;
                while(reader.TryReadKeyValue()) {
                    switch(reader.CurrentKind) {
                        case EntryKind.Section:
                            inSection = true;
                            // Removing an earlier section with the same name before adding the new
                            // one makes the last occurrence win; for example, two [a] headers
                            // leave only the entries that follow the second one.
                            if(buffer.FindByName(reader.Name) != null) buffer.RemoveByName(reader.Name);
                            section = new ReportNode(reader.Name, reader.Comment);
                            buffer.Add(section);
                            break;
                        case EntryKind.KeyValue:
                            // A key is attached to the most recent section header, so keys are
                            // expected only after one; a key before any header is malformed text.
                            if(section == null) throw new IniParseException("The key is not in a section.");
                            section.AddEntry(reader.Name, reader.Value, reader.Comment);
                            break;
                        case EntryKind.Comment:
                            if(inSection) section.AddComment(reader.Comment);
                            else lines.Add(reader.Comment);
                            break;
                    }
                }
                // The reader is closed here only after TryReadKeyValue reports no more input.
                reader.Close();
            }

            /// <summary>
            /// Create a reader for the given source with the requested options.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private IniReader CreateLineReader(TextReader textReader, ReaderOptions options) {
                IniReader reader = new IniReader(textReader);
                // ColonSeparated and Trimmed both turn comment reading off; any other option value
                // leaves the reader with its own defaults.
                switch(options) {
                    case ReaderOptions.ColonSeparated:
                        reader.ReadComments = false;
                        reader.Separators = new char[] { ':' };
                        break;
                    case ReaderOptions.Trimmed:
                        reader.ReadComments = false;
                        reader.TrimWhitespace = true;
                        break;
                }
                return reader;
            }
        }

        [Serializable]
        internal sealed partial class IniParseException: SystemException {
            /// <summary>
            /// Reader that raised the error.
            /// </summary>
            private IniReader reader;
            /// <summary>
            /// Custom info.
            /// </summary>
            private string details;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Line() {
                // Without an attached reader there is no position to report, so Line and Column
                // both fall back to 0.
                if(reader != null) return GetLineOf(reader);
                return 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Column() {
                if(reader != null) return GetColumnOf(reader);
                return 0;
            }

            public override string Message {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    // With no reader the plain message is returned. Otherwise the message, column
                    // and line are combined using the format from FormatNumber and the invariant
                    // culture, so the numbers do not change with the user's locale.
                    if(reader == null) return (string)GetMessageOf(this);
                    else {
                        CultureInfo culture = CultureInfo.InvariantCulture;
                        object format = FormatNumber(2736);
                        object[] args = new object[] {GetMessageOf(this), Column(), Line()};
                        return (string)FormatWith(culture, format, args);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IniParseException(string message, Exception innerException): base(message, innerException) {
                details = "";
            }

            /// <summary>
            /// This message-only constructor keeps the message in details, while the constructor
            /// that takes an inner exception stores an empty string there.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public IniParseException(string message): base(message) {
                details = message;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void GetObjectData(SerializationInfo info, StreamingContext context) {
                // Base exception data is copied first; the line and column values are added only
                // when a reader is attached, so they may be absent from serialized data.
                CopyObjectData(this, info, context);
                if(reader != null) {
                    AddIntValue(info, FormatNumber(2848), reader.Line);
                    AddIntValue(info, FormatNumber(2872), reader.Column);
                }
            }
        }
    }
}
