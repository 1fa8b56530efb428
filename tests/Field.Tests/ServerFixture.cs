using System;
using System.IO;
using Xunit;

namespace Field.Tests
{
	/// <summary>
	/// One FieldServer, in this process on the "local" endpoint's address, for the tests of a
	/// collection.
	/// </summary>
	public sealed class ServerFixture : IDisposable
	{
		public FieldServer.Server Server { get; } = FieldServer.Server.Start(FieldServer.Server.DefaultUrl, Path.Combine(AppContext.BaseDirectory, "seed.json"));

		public void Dispose() => Server.Dispose();
	}

	[CollectionDefinition("server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}
}
