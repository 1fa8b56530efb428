// Stand-in server: one received command, its name and its arguments read back with the RPC codec.
using System.Linq;
using System.Xml.Linq;
using CalbedexShared.RPC;
using Field.Service;

namespace FieldServer
{
	public class Command
	{
		readonly XElement _xml;

		public Command(XElement xml)
		{
			_xml = xml;
		}

		public string Name => (string)_xml.Attribute("Name");

		public T Arg<T>(string name) => RpcSerializer.Deserialize<T>(_xml.Elements("Argument").FirstOrDefault(a => (string)a.Attribute("Name") == name));

		public string Auth => Arg<BasicRequestInfo>("requestInfo")?.Session?.Auth;

		public int ProjectID => Arg<int>("projectID");
	}
}
