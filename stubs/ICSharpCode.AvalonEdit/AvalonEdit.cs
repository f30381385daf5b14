/*
 * Stand-in for ICSharpCode.AvalonEdit, the WPF code editor, which no registry here serves. The
 * editor is a plain TextBox that holds the highlighting definition without drawing colours; the
 * loader reads a definition's name from an XSHD document. Only what the client calls is here.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
	public class TextEditor : TextBox
	{
		public IHighlightingDefinition SyntaxHighlighting { get; set; }
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
	public interface IHighlightingDefinition
	{
		string Name { get; }
	}

	public interface IHighlightingDefinitionReferenceResolver
	{
	}

	public class HighlightingManager : IHighlightingDefinitionReferenceResolver
	{
		public static readonly HighlightingManager Instance = new HighlightingManager();
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
	public static class HighlightingLoader
	{
		private class Definition : IHighlightingDefinition
		{
			public string Name { get; set; }
		}

		/// <summary>
		/// Reads an XSHD document; its root must be a SyntaxDefinition element.
		/// </summary>
		public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
		{
			reader.MoveToContent();
			if (reader.LocalName != "SyntaxDefinition")
				throw new XmlException("Not a syntax definition: " + reader.LocalName);
			return new Definition { Name = reader.GetAttribute("name") };
		}
	}
}
