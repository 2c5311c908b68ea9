/*
 * Writes INI-format text to a wrapped TextWriter, while a companion ordered dictionary keeps
 * key/value entries in insertion order next to a hash lookup. The writer follows a small state
 * machine: it starts in Start, moves to BeforeFirstSection on a blank line or comment, to Section
 * once a section header is written, and to Closed on Close. Key/value lines are refused until a
 * section header has been written. Every output line passes through WriteLine, which appends the
 * looked-up newline and prefixes the shared lineBuffer contents. The dictionary pairs a Hashtable
 * for lookup with an ArrayList of DictionaryEntry for order, and its setters update both.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Licensing.Verification;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        internal partial class IniWriter
          : IDisposable
        {
            /// <summary>
            /// Defaults are ';' for comments and '=' between key and value, and lineBuffer starts
            /// empty.
            /// </summary>
            public IniWriter(TextWriter writer)
            {
                commentChar = ';';
                keyValueSeparator = '=';
                newLine = LookupString(3284);
                lineBuffer = new StringBuilder();
                innerWriter = writer;
                // Only a StreamWriter exposes its underlying stream; it is kept so Dispose can
                // close it as well. Other writers leave baseStream null.
                StreamWriter streamWriter = writer as StreamWriter;
                if (streamWriter != null)
                {
                    baseStream = streamWriter.BaseStream;
                }
            }

            /// <summary>
            /// Close closes the inner writer but leaves the disposed flag unset, so a later
            /// Dispose calls Close again on it.
            /// </summary>
            public void Close()
            {
                innerWriter.Close();
                this.state = WriterState.Closed;
            }

            public void Flush()
            {
                innerWriter.Flush();
            }

            public override string ToString()
            {
                return this.innerWriter.ToString();
            }

            /// <summary>
            /// Moves the state to Section, which is what later lets EnsureWritable accept key/value
            /// lines.
            /// </summary>
            public void WriteSection(string section)
            {
                ThrowIfClosed();
                this.state = WriterState.Section;
                WriteLine(LookupString(3292) + section + LookupString(3298));
            }

            public void WriteSectionWithComment(string section, string comment)
            {
                ThrowIfClosed();
                this.state = WriterState.Section;
                WriteLine(LookupString(3292) + section + LookupString(3298) + FormatComment(comment));
            }

            public void WriteKeyValue(string key, string value)
            {
                EnsureWritable();
                // The line is the key, the string with id 320, the separator char, id 320 again,
                // and the formatted value. With key "a", value "b" and quoting off, that gives
                // "a", id 320, '=', id 320, "b", then newLine.
                WriteLine(string.Concat(key, LookupString(320), keyValueSeparator, LookupString(320), FormatValue(value)));
            }

            public void WriteKeyValueWithComment(string key, string value, string comment)
            {
                EnsureWritable();
                WriteLine(string.Concat(key, LookupString(320), keyValueSeparator, LookupString(320), FormatValue(value), FormatComment(comment)));
            }

            public void WriteEmptyLine()
            {
                ThrowIfClosed();
                // A blank line or comment before any section only advances Start to
                // BeforeFirstSection, which still blocks key/value writes.
                if (this.state == WriterState.Start)
                {
                    this.state = WriterState.BeforeFirstSection;
                }

                WriteLine("");
            }

            public void WriteComment(string comment)
            {
                ThrowIfClosed();
                if (this.state == WriterState.Start)
                {
                    this.state = WriterState.BeforeFirstSection;
                }

                // A null comment writes an empty line rather than a bare comment marker.
                if (comment != null)
                {
                    WriteLine(string.Concat(commentChar, LookupString(320), comment));
                }
                else
                {
                    WriteLine("");
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }

            protected virtual void Dispose(bool disposing)
            {
                // The disposed flag makes repeated Dispose calls do nothing after the first.
                if (this.disposed)
                {
                    return;
                }

                innerWriter.Close();
                if (baseStream != null)
                {
                    baseStream.Close();
                }

                this.disposed = true;
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
            }

            private string FormatValue(string value)
            {
                // Quotes are added before StripNewLines runs, so the removal applies to the quoted
                // value as a whole.
                if (quoteValues)
                {
                    return StripNewLines("\"" + value + "\"");
                }

                return StripNewLines(value);
            }

            /// <summary>
            /// Throws unless a section header has already been written and the writer is open.
            /// </summary>
            private void EnsureWritable()
            {
                ThrowIfClosed();
                switch (this.state)
                {
                    case WriterState.Start:
                    case WriterState.BeforeFirstSection:
                        throw new InvalidOperationException(LookupString(3304));
                    case WriterState.Closed:
                        throw new InvalidOperationException(LookupString(3366));
                }
            }

            private void ThrowIfClosed()
            {
                if (this.state == WriterState.Closed)
                {
                    throw new InvalidOperationException(LookupString(3366));
                }
            }

            private string FormatComment(string comment)
            {
                // Null yields an empty suffix, so the line ends directly after the value or
                // section header.
                if (comment == null)
                {
                    return "";
                }

                return string.Concat(LookupString(320), commentChar, LookupString(320), comment);
            }

            /// <summary>
            /// Whatever lineBuffer holds is prefixed to every write; with the empty buffer from the
            /// constructor, the text goes out unchanged.
            /// </summary>
            private void WriteRaw(string text)
            {
                innerWriter.Write(lineBuffer.ToString() + text);
            }

            private void WriteLine(string text)
            {
                this.WriteRaw(text + newLine);
            }

            private string StripNewLines(string value)
            {
                return value.Replace(LookupString(3410), "");
            }

            internal static string LookupString(int id)
            {
                return LicenseValidator.DecryptString(id);
            }

            /// <summary>
            /// These helpers cast their object argument to StringBuilder, so any other type throws
            /// InvalidCastException.
            /// </summary>
            internal static int GetBuilderLength(object builder)
            {
                return ((StringBuilder)builder).Length;
            }

            internal static object RemoveFromBuilder(object builder, int startIndex, int length)
            {
                return ((StringBuilder)builder).Remove(startIndex, length);
            }
        }

        internal sealed partial class OrderedHashtable
          : IDictionary, ICollection, IEnumerable
        {
            /// <summary>
            /// hashIndex answers key lookups, while entryList keeps insertion order for positional
            /// access and enumeration of keys and values.
            /// </summary>
            private Hashtable hashIndex;
            private ArrayList entryList;

            /// <summary>
            /// Count comes from the ordered list, which the setters keep in step with hashIndex.
            /// </summary>
            public int Count { get { return this.entryList.Count; } }
            public bool IsFixedSize { get { return false; } }
            public bool IsReadOnly { get { return false; } }
            public bool IsSynchronized { get { return false; } }

            public object GetValueAt(int index)
            {
                return ((DictionaryEntry)this.entryList[index]).Value;
            }

            /// <summary>
            /// Only the value is replaced; the key at that position stays, and both stores are
            /// updated so they agree.
            /// </summary>
            public void SetEntryAt(int index, object value)
            {
                if (index < 0 || index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException((string)LookupMessage(3416));
                }

                object key = ((DictionaryEntry)this.entryList[index]).Key;
                this.entryList[index] = new DictionaryEntry(key, value);
                this.hashIndex[key] = value;
            }

            public object this[object key]
            {
                get { return this.hashIndex[key]; }
                set
                {
                    // An existing key keeps its position in entryList and gets only a new value; a
                    // new key goes through Add.
                    if (this.hashIndex.Contains(key))
                    {
                        this.hashIndex[key] = value;
                        this.entryList[IndexOfKey(key)] = new DictionaryEntry(key, value);
                    }
                    else
                    {
                        Add(key, value);
                    }
                }
            }

            public ICollection Keys
            {
                get
                {
                    // Keys and Values each return a new ArrayList built in insertion order, so
                    // later changes to the dictionary do not show up in a list already returned.
                    ArrayList keys = new ArrayList();
                    for (int i = 0; i < this.entryList.Count; i++)
                    {
                        keys.Add(((DictionaryEntry)this.entryList[i]).Key);
                    }

                    return keys;
                }
            }

            public ICollection Values
            {
                get
                {
                    ArrayList values = new ArrayList();
                    for (int i = 0; i < this.entryList.Count; i++)
                    {
                        values.Add(((DictionaryEntry)this.entryList[i]).Value);
                    }

                    return values;
                }
            }

            /// <summary>
            /// The instance itself serves as the lock object, and IsSynchronized reports false.
            /// </summary>
            public object SyncRoot { get { return this; } }
        }
    }
}
