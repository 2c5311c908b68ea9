using System;

namespace HardwareIdentity
{
	internal sealed partial class IniFile
	{
		internal partial class IniReader
		{
			/// <summary>
			/// Reads the next line into Name, Value, Comment and CurrentKind. Returns false at the
			/// end of the text; a section without its closing bracket, a key line without a
			/// separator or with no key throws IniParseException.
			/// </summary>
			private bool ReadNextEntry()
			{
				string text = reader.ReadLine();
				ClearBuffers();
				if (text == null)
				{
					tokenType = ReadState.EndOfFile;
					return false;
				}
				// Line stays 1 for the first line read and counts up from there.
				if (isNewLine)
				{
					line++;
				}
				isNewLine = true;
				column = 1;
				int start = 0;
				while (start < text.Length && char.IsWhiteSpace(text[start]))
				{
					start++;
				}
				if (start == text.Length)
				{
					return true;
				}
				column = start + 1;
				if (Array.IndexOf(commentChars, text[start]) >= 0)
				{
					if (readComments)
					{
						currentKind = EntryKind.Comment;
						SetComment(text.Substring(start + 1));
					}
					return true;
				}
				if (text[start] == '[')
				{
					int end = text.IndexOf(']', start);
					if (end < 0)
					{
						column = text.Length + 1;
						throw new IniParseException("The section has no closing bracket.");
					}
					currentKind = EntryKind.Section;
					nameBuilder.Append(Clean(text.Substring(start + 1, end - start - 1)));
					ReadTrailingComment(text, end + 1);
					return true;
				}
				int separator = text.IndexOfAny(separators, start);
				if (separator <= start)
				{
					column = separator < 0 ? text.Length + 1 : separator + 1;
					throw new IniParseException("The line is neither a section, a key nor a comment.");
				}
				currentKind = EntryKind.KeyValue;
				nameBuilder.Append(Clean(text.Substring(start, separator - start)));
				int valueEnd = readComments ? text.IndexOfAny(commentChars, separator + 1) : -1;
				if (valueEnd < 0)
				{
					valueEnd = text.Length;
				}
				valueBuilder.Append(Clean(text.Substring(separator + 1, valueEnd - separator - 1)));
				ReadTrailingComment(text, valueEnd);
				return true;
			}

			/// <summary>
			/// Takes a comment that follows an entry on the same line, when comments are read.
			/// </summary>
			private void ReadTrailingComment(string text, int position)
			{
				int index = text.IndexOfAny(commentChars, position);
				if (readComments && index >= 0)
				{
					SetComment(text.Substring(index + 1));
				}
			}

			private void SetComment(string text)
			{
				hasComment = true;
				commentBuilder.Append(Clean(text));
			}

			private string Clean(string text)
			{
				return trimWhitespace ? text.Trim() : text;
			}
		}
	}
}
