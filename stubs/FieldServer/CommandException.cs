// Stand-in server: a refused command, answered as an Error element with its result code.
using System;

namespace FieldServer
{
	public class CommandException : Exception
	{
		public string Result { get; }

		public CommandException(string result, string message) : base(message)
		{
			Result = result;
		}
	}
}
