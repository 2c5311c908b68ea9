using System.Collections;
using System.IO;
using System.Text;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        internal enum EntryKind
        {
            Empty,
            Section,
            KeyValue,
            Comment
        }

        internal enum ReadState
        {
            Initial,
            Interactive,
            EndOfFile,
            Closed
        }

        internal enum ReaderOptions
        {
            None,
            ColonSeparated,
            Trimmed
        }

        internal enum WriterState
        {
            Start,
            BeforeFirstSection,
            Section,
            Closed
        }

        /// <summary>
        /// One section of a document: its name, its comment and its entries in the order added.
        /// </summary>
        internal sealed class ReportNode
        {
            /// <summary>
            /// This holds IniEntry objects. GetEntry returns object, so callers cast, and an index
            /// out of range throws.
            /// </summary>
            private readonly ArrayList entries = new ArrayList();

            private readonly string comment;

            public ReportNode(string name) : this(name, null)
            {
            }

            public ReportNode(string name, string comment)
            {
                Name = name;
                this.comment = comment;
            }

            public string Name { get; }

            public string GetComment()
            {
                return comment;
            }

            public int GetEntryCount()
            {
                return entries.Count;
            }

            public object GetEntry(int index)
            {
                return entries[index];
            }

            public void AddComment(string text)
            {
                // Comment entries have an empty name and value, and the text is kept in the last
                // field.
                entries.Add(new IniEntry("", "", EntryKind.Comment, text));
            }

            public void AddEntry(string name, string value, string text)
            {
                entries.Add(new IniEntry(name, value, EntryKind.KeyValue, text));
            }
        }

        /// <summary>
        /// The sections of a document, in the order they were added.
        /// </summary>
        internal sealed class CollectionAdder
        {
            private readonly ArrayList sections = new ArrayList();

            public int Count { get { return sections.Count; } }

            public void Add(ReportNode section)
            {
                sections.Add(section);
            }

            public object GetAt(int index)
            {
                return sections[index];
            }

            /// <summary>
            /// Matches the name exactly and case-sensitively. Returns the first match, or null when
            /// there is none.
            /// </summary>
            public ReportNode FindByName(string name)
            {
                foreach (ReportNode section in sections)
                {
                    if (section.Name == name)
                    {
                        return section;
                    }
                }
                return null;
            }

            /// <summary>
            /// With duplicate names only the first such section goes. With no match, Remove is
            /// given null and nothing is removed.
            /// </summary>
            public void RemoveByName(string name)
            {
                sections.Remove(FindByName(name));
            }
        }

        internal partial class IniWriter
        {
            private TextWriter innerWriter;
            private Stream baseStream;
            private StringBuilder lineBuffer;
            private string newLine;
            private char commentChar;
            private char keyValueSeparator;
            private bool quoteValues;
            private WriterState state = WriterState.Start;
            private bool disposed;
        }

        internal static class DisplaySettings
        {
            /// <summary>
            /// The rendered document's bytes, as BuildHardwareReport makes them.
            /// </summary>
            public static byte[] SerializeSection(Document document)
            {
                MemoryStream stream = new MemoryStream();
                document.Render(new StreamWriter(stream));
                return stream.ToArray();
            }
        }
    }
}
