/*
 * Reads INI-style text one entry at a time through IniReader, which fills name, value and comment
 * buffers and tracks the current entry kind, line and column. IniEntry is a plain record of those
 * same four pieces. TryReadEntry and TryReadLine both go through TryReadKeyValue, repeating it
 * until a section or a key/value entry turns up. TryReadKeyValue refuses to read once the state is
 * EndOfFile or Closed. IniParseException holds static helpers that each cast their object
 * arguments and forward to a single call, such as reading a reader's position or adding an int to
 * serialization data.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Bootstrap;
using EmbeddedResources;
using Licensing.Verification;

namespace HardwareIdentity
{
	internal sealed partial class IniFile
	{
		internal sealed partial class IniParseException : SystemException
		{
			/// <summary>
			/// The argument must be an IniReader; any other object makes the cast throw
			/// InvalidCastException, and the same holds for GetLineOf.
			/// </summary>
			internal static int GetColumnOf(object reader)
			{
				return ((IniReader)reader).Column;
			}

			internal static bool ReturnTrue()
			{
				return true;
			}

			internal static bool ReturnFalse()
			{
				return false;
			}

			internal static int GetLineOf(object reader)
			{
				return ((IniReader)reader).Line;
			}

			internal static object GetMessageOf(object exception)
			{
				return ((Exception)exception).Message;
			}

			/// <summary>
			/// Hands the integer to LicenseValidator.DecryptString and returns that result
			/// unchanged, typed as object.
			/// </summary>
			internal static object FormatNumber(int e)
			{
				return LicenseValidator.DecryptString(e);
			}

			/// <summary>
			/// Each argument is cast to the type string.Format expects, so args must be an object
			/// array or the cast throws.
			/// </summary>
			internal static object FormatWith(object provider, object format, object args)
			{
				return string.Format((IFormatProvider)provider, (string)format, (object[])args);
			}

			internal static void Fail()
			{
				Bootstrapper.DoNothing();
			}

			/// <summary>
			/// Forwards to Exception.GetObjectData so the base exception's fields are written into
			/// the given SerializationInfo.
			/// </summary>
			internal static void CopyObjectData(object exception, object info, StreamingContext context)
			{
				((Exception)exception).GetObjectData((SerializationInfo)info, context);
			}

			internal static void AddIntValue(object info, object name, int value)
			{
				((SerializationInfo)info).AddValue((string)name, value);
			}

			internal static void InitStatics()
			{
				EmbeddedAssemblyLoader.Initialize();
			}
		}

		internal class FormatVersionAttribute : Attribute
		{
			/// <summary>
			/// The version argument is not stored anywhere; the constructor only calls
			/// Bootstrapper.DoNothing.
			/// </summary>
			public FormatVersionAttribute(ulong version)
			{
				Bootstrapper.DoNothing();
			}

			/// <summary>
			/// As a static constructor, this runs EmbeddedAssemblyLoader.Initialize once, before
			/// the attribute type is first used.
			/// </summary>
			static FormatVersionAttribute()
			{
				EmbeddedAssemblyLoader.Initialize();
			}

			internal static bool IsEnabled()
			{
				return true;
			}

			internal static bool IsDisabled()
			{
				return false;
			}
		}

		internal class IniEntry
		{
			private EntryKind entryKind = EntryKind.Empty;

			private string entryName = "";

			private string entryValue = "";

			private string entryComment;

			public EntryKind Kind
			{
				get
				{
					return entryKind;
				}
				set
				{
					entryKind = value;
				}
			}

			public string Value
			{
				get
				{
					return entryValue;
				}
				set
				{
					entryValue = value;
				}
			}

			public string Name
			{
				get
				{
					return entryName;
				}
			}

			public string Comment
			{
				get
				{
					return entryComment;
				}
				set
				{
					entryComment = value;
				}
			}

			/// <summary>
			/// Name has no setter, so the name given here stays fixed for the entry's lifetime,
			/// while kind, value and comment can still change.
			/// </summary>
			protected internal IniEntry(string name, string value, EntryKind kind, string comment)
			{
				entryName = name;
				entryValue = value;
				entryKind = kind;
				entryComment = comment;
			}
		}

		internal partial class IniReader : IDisposable
		{
			private int line = 1;

			private int column = 1;

			private EntryKind currentKind = EntryKind.Empty;

			private TextReader reader;

			private bool isNewLine;

			private StringBuilder nameBuilder = new StringBuilder();

			private StringBuilder valueBuilder = new StringBuilder();

			private StringBuilder commentBuilder = new StringBuilder();

			private ReadState tokenType = ReadState.Initial;

			private bool hasComment;

			private bool isDisposed;

			private bool trimWhitespace;

			private bool readComments = true;

			private char[] commentChars = new char[] { ';' };

			private char[] separators = new char[] { '=' };

			public string Name
			{
				get
				{
					return nameBuilder.ToString();
				}
			}

			public string Value
			{
				get
				{
					return valueBuilder.ToString();
				}
			}

			public EntryKind CurrentKind
			{
				get
				{
					return currentKind;
				}
			}

			public string Comment
			{
				get
				{
					// hasComment separates "no comment" (null) from a comment that is present but
					// empty (an empty string).
					if (!hasComment)
					{
						return null;
					}
					return commentBuilder.ToString();
				}
			}

			public int Line
			{
				get
				{
					return line;
				}
			}

			public int Column
			{
				get
				{
					return column;
				}
			}

			public bool IsNewLine
			{
				get
				{
					return isNewLine;
				}
				set
				{
					isNewLine = value;
				}
			}

			public ReadState TokenType
			{
				get
				{
					return tokenType;
				}
			}

			public bool TrimWhitespace
			{
				get
				{
					return trimWhitespace;
				}
				set
				{
					trimWhitespace = value;
				}
			}

			public bool ReadComments
			{
				get
				{
					return readComments;
				}
				set
				{
					readComments = value;
				}
			}

			public IniReader(string filePath)
			{
				reader = new StreamReader(filePath);
			}

			public IniReader(TextReader textReader)
			{
				reader = textReader;
			}

			public bool TryReadKeyValue()
			{
				bool result = false;
				// Once EndOfFile or Closed is reached, every later call returns false without
				// touching the underlying reader.
				if (tokenType != ReadState.EndOfFile && tokenType != ReadState.Closed)
				{
					tokenType = ReadState.Interactive;
					result = ReadNextEntry();
				}
				return result;
			}

			public bool TryReadEntry()
			{
				bool result = false;
				// For example, with key, key, section in the input, the loop reads three times and
				// returns true with CurrentKind set to Section.
				while (true)
				{
					result = TryReadKeyValue();
					if (currentKind == EntryKind.Section || !result)
					{
						break;
					}
				}
				return result;
			}

			public bool TryReadLine()
			{
				bool result = false;
				// A section header ends the search with false even when it was read successfully,
				// so a caller reading keys within one section stops there; the header is still
				// consumed.
				while (true)
				{
					result = TryReadKeyValue();
					if (currentKind == EntryKind.Section)
					{
						result = false;
						break;
					}
					if (currentKind == EntryKind.KeyValue || !result)
					{
						break;
					}
				}
				return result;
			}

			public void Close()
			{
				// Clearing first leaves Name and Value empty, Comment null and CurrentKind Empty
				// after the reader is closed.
				ClearBuffers();
				tokenType = ReadState.Closed;
				if (reader != null)
				{
					reader.Close();
				}
			}

			public void Dispose()
			{
				Dispose(true);
			}

			public char[] CommentChars
			{
				get
				{
					return new char[0];
				}
				set
				{
				}
			}

			public char[] Separators
			{
				get
				{
					// Returns a copy, so changing the returned array does not alter the reader's
					// separators; the setter stores the caller's array as given.
					char[] array = new char[separators.Length];
					Array.Copy(separators, 0, array, 0, separators.Length);
					return array;
				}
				set
				{
					// An empty separator set is rejected with an ArgumentException whose message
					// comes from IniWriter.LookupString.
					if (value.Length < 1)
					{
						throw new ArgumentException(IniWriter.LookupString(2900));
					}
					separators = value;
				}
			}

			protected virtual void Dispose(bool disposing)
			{
				// The isDisposed flag makes repeated calls do nothing.
				if (!isDisposed)
				{
					reader.Close();
					isDisposed = true;
					if (disposing)
					{
						GC.SuppressFinalize(this);
					}
				}
			}

			private void ClearBuffers()
			{
				// Remove(0, Length) empties each builder in place, so the same builders are reused
				// for the next entry.
				nameBuilder.Remove(0, nameBuilder.Length);
				valueBuilder.Remove(0, valueBuilder.Length);
				commentBuilder.Remove(0, commentBuilder.Length);
				currentKind = EntryKind.Empty;
				hasComment = false;
			}
		}
	}
}
