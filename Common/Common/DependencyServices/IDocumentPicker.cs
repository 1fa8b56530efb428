using System;

namespace Common.DependencyServices
{
	public interface IDocumentPicker
	{
		/// <summary>
		/// Lets the user choose a document; picked gets the local path of the chosen file.
		/// </summary>
		void ShowDocumentPicker(Action<string> picked);
	}
}
