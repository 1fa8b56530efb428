// Stand-in for the project server: `dotnet run --project stubs/FieldServer [-- url [seed.json]]`.
using System;
using System.IO;

namespace FieldServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var url = args.Length > 0 ? args[0] : Server.DefaultUrl;
			var seed = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
			using (var server = Server.Start(url, seed))
			{
				Console.WriteLine("FieldServer listening on " + url);
				server.WaitForShutdown();
			}
		}
	}
}
