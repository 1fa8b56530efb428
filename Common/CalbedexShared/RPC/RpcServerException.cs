using System;
using System.Xml.Linq;

namespace CalbedexShared.RPC
{
	/// <summary>
	/// The server answered a command with an error: its result code, its message and the answer
	/// as sent.
	/// </summary>
	public class RpcServerException : Exception
	{
		public string Result { get; }
		public XElement Xml { get; }

		public RpcServerException(string result, string message, XElement xml) : base(result + ": " + message)
		{
			Result = result;
			Xml = xml;
		}
	}
}
