using System.Xml.Linq;

namespace CalbedexShared.RPC
{
	/// <summary>
	/// Builds one XML command: its name, its version and its named arguments, in the order they
	/// are added.
	/// </summary>
	public class CommandBuilder
	{
		public string Name { get; }
		public int Version { get; }
		readonly XElement _command;

		public CommandBuilder(string name, int version)
		{
			Name = name;
			Version = version;
			_command = new XElement("Command", new XAttribute("Name", name), new XAttribute("Version", version));
		}

		/// <summary>
		/// Any value: objects, lists and byte arrays are written out in full.
		/// </summary>
		public CommandBuilder AddArgument<T>(string name, T value)
		{
			_command.Add(RpcSerializer.Serialize("Argument", typeof(T), value, new XAttribute("Name", name)));
			return this;
		}

		/// <summary>
		/// A plain value (number, text, flag, date) written as the argument's text.
		/// </summary>
		public CommandBuilder AddArgumentSimple<T>(string name, T value) => AddArgument(name, value);

		public XElement ToXml() => new XElement(_command);
	}
}
