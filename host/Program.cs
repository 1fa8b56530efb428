using System;
using System.Linq;
using Field.Models;

namespace FieldHost
{
	/// <summary>
	/// `dotnet run --project host [-- --data FOLDER] [--freebim] [--link URL] [--settle MS]`: starts the app and
	/// reads the screen's commands (show, type, tap, back, quit) from standard input.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
			var screen = Host.Start(Option("--data"), args.Contains("--freebim") ? Product.FreeBim : Product.Field, Option("--link"),
				int.TryParse(Option("--settle"), out var settle) ? settle : 400);
			Console.WriteLine(screen.Show());
			Console.Write("> ");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
					break;
				Console.WriteLine(screen.Execute(line));
				Console.Write("> ");
			}
		}
	}
}
