using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Field.Tests
{
	/// <summary>
	/// The app as a user has it: host/'s program started on a data folder, driven through its
	/// screen commands; Do returns the screen printed after each command.
	/// </summary>
	public sealed class HostSession : IDisposable
	{
		readonly Process _host;
		public string DataFolder { get; }
		public string Screen { get; private set; }

		public HostSession(string dataFolder = null, params string[] arguments)
		{
			DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("field-host-").FullName;
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FieldHost.dll"));
			start.ArgumentList.Add("--data");
			start.ArgumentList.Add(DataFolder);
			foreach (var argument in arguments)
				start.ArgumentList.Add(argument);
			_host = Process.Start(start);
			_host.ErrorDataReceived += (s, e) => Errors.AppendLine(e.Data);
			_host.BeginErrorReadLine();
			Screen = ReadScreen();
		}

		public StringBuilder Errors { get; } = new StringBuilder();

		public string Do(string command)
		{
			_host.StandardInput.WriteLine(command);
			return Screen = ReadScreen();
		}

		/// <summary>
		/// Types the e-mail and password on the login page, logs in and, given a project, picks it.
		/// </summary>
		public string LogIn(string email, string password, string project = null)
		{
			Do("type E-mail " + email);
			Do("type Password " + password);
			Do("tap Log in");
			return project == null ? Screen : Do("tap " + project);
		}

		/// <summary>
		/// The screen up to the host's prompt, a line that starts with "> ".
		/// </summary>
		string ReadScreen()
		{
			var text = new StringBuilder();
			var read = Task.Run(() =>
			{
				int c;
				while ((c = _host.StandardOutput.Read()) >= 0)
				{
					text.Append((char)c);
					if (text.Length >= 2 && text[text.Length - 1] == ' ' && text[text.Length - 2] == '>' && (text.Length == 2 || text[text.Length - 3] == '\n'))
						return true;
				}
				return false;
			});
			if (!read.Wait(TimeSpan.FromSeconds(60)) || !read.Result)
				throw new InvalidOperationException("The host stopped answering.\n" + text + "\n" + Errors);
			return text.ToString(0, text.Length - 2).TrimEnd();
		}

		public void Dispose()
		{
			try
			{
				_host.StandardInput.WriteLine("quit");
				if (!_host.WaitForExit(10000))
					_host.Kill();
			}
			catch (Exception e) when (e is InvalidOperationException || e is IOException)
			{
			}
			_host.Dispose();
		}
	}
}
