/*
 * Holds a list of lines and a CollectionAdder buffer. Constructors that take a reader parse the
 * input at once, while the parameterless one only creates empty containers.
 */
using System.Collections;
using System.IO;

namespace HardwareIdentity
{
internal sealed partial class IniFile
{
internal sealed partial class Document
{
#region Variables
private CollectionAdder buffer = null;
private ArrayList lines = null;
#endregion

#region Constructors
public Document(TextReader reader) : this(reader, ReaderOptions.None)
{
}
public Document(TextReader reader, ReaderOptions options)
{
	lines = new ArrayList();
	buffer = new CollectionAdder();
	// The TextReader path first wraps the reader according to options, and then parses it the same
	// way as the IniReader path.
	ParseLine(CreateLineReader(reader, options));
}
public Document(IniReader reader)
{
	buffer = new CollectionAdder();
	lines = new ArrayList();
	ParseLine(reader);
}
public Document()
{
	buffer = new CollectionAdder();
	lines = new ArrayList();
}
#endregion

#region Properties
#endregion

#region Methods
public IniFile.CollectionAdder GetBuffer()
{
	return buffer;
}
#endregion
}
}
}
