// Stand-in server: what the server knows, read from the seed file, and what was posted since.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Field.Service;
using Newtonsoft.Json;

namespace FieldServer
{
	public partial class Store
	{
		public List<SeedUser> Users { get; set; } = new List<SeedUser>();
		public List<ProjectItem> Projects { get; set; } = new List<ProjectItem>();

		readonly ConcurrentDictionary<string, SeedUser> _auths = new ConcurrentDictionary<string, SeedUser>();

		public static Store Load(string seedPath)
		{
			var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(seedPath));
			foreach (var user in store.Users.Where(u => u.Auth != null))
				store._auths[user.Auth] = user;
			return store;
		}

		/// <summary>
		/// A new auth for the user whose e-mail and password match, or null.
		/// </summary>
		public string SignIn(string email, string password)
		{
			var user = Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);
			if (user == null)
				return null;
			var auth = Guid.NewGuid().ToString("N");
			_auths[auth] = user;
			return auth;
		}

		public SeedUser UserForAuth(string auth) => auth != null && _auths.TryGetValue(auth, out var user) ? user : null;

		public List<ProjectItem> ProjectsOf(SeedUser user) => Projects.Where(p => user.Projects.Contains(p.ID)).ToList();

		public List<ProjectItem> InvitationsOf(SeedUser user) => Projects.Where(p => user.Invitations.Contains(p.ID)).ToList();
	}
}
