using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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
			// A folder of its own under a folder of its own: the app also looks beside its data folder.
			DataFolder = dataFolder ?? Path.Combine(Directory.CreateTempSubdirectory("field-host-").FullName, "data");
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FieldHost.dll"));
			start.ArgumentList.Add("--data");
			start.ArgumentList.Add(DataFolder);
			// The host waits this long for the app to go quiet after each command, as on a slow phone.
			start.ArgumentList.Add("--settle");
			start.ArgumentList.Add("600");
			foreach (var argument in arguments)
				start.ArgumentList.Add(argument);
			_host = Process.Start(start);
			_host.ErrorDataReceived += (s, e) => Errors.AppendLine(e.Data);
			_host.BeginErrorReadLine();
			Screen = ReadScreen();
		}

		public StringBuilder Errors { get; } = new StringBuilder();

		/// <summary>
		/// Carries out the command, then looks again until the screen stops changing, as a user
		/// waits for a page that loads in the background.
		/// </summary>
		public string Do(string command)
		{
			_host.StandardInput.WriteLine(command);
			var screen = ReadScreen();
			// The host's answer to the command itself ("! ...") stays in front.
			var answer = screen.StartsWith("! ") ? screen.Substring(0, screen.IndexOf('\n') + 1) : "";
			screen = screen.Substring(answer.Length);
			// So do the lines of what the command handed to another app.
			var opened = string.Concat(screen.Split('\n').Where(l => l.StartsWith("-- opened ")).Select(l => "\n" + l));
			screen = string.Join("\n", screen.Split('\n').Where(l => !l.StartsWith("-- opened ")));
			for (var look = 0; look < 10; look++)
			{
				_host.StandardInput.WriteLine("show");
				var again = ReadScreen();
				if (again == screen)
					break;
				screen = again;
			}
			return Screen = answer + screen + opened;
		}

		/// <summary>
		/// Shows the screen again until it holds the text, for up to two minutes: the app loads some
		/// pages in the background, and a slow machine takes its time.
		/// </summary>
		public string WaitFor(string text)
		{
			var clock = Stopwatch.StartNew();
			while (!Screen.Contains(text) && clock.Elapsed < TimeSpan.FromMinutes(2))
			{
				Thread.Sleep(250);
				Do("show");
			}
			return Screen;
		}

		/// <summary>
		/// From a page that offers "Select location": Main building's level and its drawing, until
		/// the drawing shows the given text (a room or sign).
		/// </summary>
		public string OpenDrawing(string level, string drawing, string shown)
		{
			WaitFor("Select location");
			Do("tap Select location");
			WaitFor("row: Main building");
			Do("tap Main building");
			WaitFor("row: " + level);
			Do("tap " + level);
			WaitFor(drawing);
			Do("tap " + drawing);
			return WaitFor(shown);
		}

		/// <summary>
		/// On the compose page's type list: picks the type and the responsible, takes the subject as
		/// typed and types the description; the screen after that.
		/// </summary>
		public string FillInTask(string type, string responsible, string subject, string description)
		{
			Do("tap " + type);
			Do("tap Responsible *");
			Do("tap " + responsible);
			Do("tap Subject *");
			Do("type Subject " + subject);
			Do("tap Use \"" + subject + "\"");
			return Do("type Description " + description);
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
