// Stand-in for the project server's mobile entry point: answers the app's commands for the
// signed-in user from the store. Each command is a method of this class named as the command,
// taking the request; the areas (projects, tasks, ...) stand in their own partial files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Field.Service;

namespace FieldServer
{
	public partial class FieldService
	{
		readonly Store _store;
		readonly Dictionary<string, MethodInfo> _commands;

		public FieldService(Store store)
		{
			_store = store;
			_commands = typeof(FieldService).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
				.Where(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Request))
				.ToDictionary(m => m.Name);
		}

		/// <summary>
		/// What a command handler gets: the command, its signed-in user and, when the user belongs
		/// to the command's project, that project.
		/// </summary>
		protected class Request
		{
			public Command Command;
			public SeedUser User;
			public ProjectItem Project;

			public T Arg<T>(string name) => Command.Arg<T>(name);
		}

		/// <summary>
		/// Commands that need no project of the user's.
		/// </summary>
		static readonly HashSet<string> WithoutProject = new HashSet<string> { "GetProjectCompactItems3", "GetProjectServiceBaseUrl", "GetUserProfile", "AcceptInvitation", "RejectInvitation" };

		public object Handle(Command command)
		{
			var user = _store.UserForAuth(command.Auth) ?? throw new CommandException("UnknownAuthentication", "Unrecognized auth");
			if (!_commands.TryGetValue(command.Name, out var method))
				throw new CommandException("ServerError", "Unknown command " + command.Name);
			var project = _store.ProjectsOf(user).FirstOrDefault(p => p.ID == command.ProjectID);
			if (project == null && !WithoutProject.Contains(command.Name))
				throw new CommandException("PermissionFail", "No access to the project");
			object answer;
			try
			{
				answer = method.Invoke(this, new object[] { new Request { Command = command, User = user, Project = project } });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			// The app reads no Result: a refusal goes back as an Error, which its client throws with the message the page shows.
			if (answer is RemoteResponse refused && refused.Result != RemoteResponseExecutionResultEnum.Success)
				throw new CommandException(refused.Result.ToString(), refused.Message);
			return answer;
		}
	}
}
