using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CalbedexShared.RPC
{
	/// <summary>
	/// Posts an XML command to the service URL and reads the XML answer: a Response element that
	/// holds the value, or an Error element with a result code and a message. A "WrongEndpoint"
	/// error runs WrongEndpointHandler and sends the command once more; any other error goes to
	/// HandleServerError and, unless that handled it, is thrown as a ServerException. A failed
	/// transport throws NetworkException, an answer that isn't XML ProtocolException.
	/// </summary>
	public class BaseClient
	{
		/// <summary>
		/// The server answered with an error: its result code, its own message and the answer.
		/// </summary>
		public class ServerException : Exception
		{
			public string ResultCode { get; }
			public XElement Xml { get; }

			public ServerException(string resultCode, string message, XElement xml) : base(message)
			{
				ResultCode = resultCode;
				Xml = xml;
			}
		}

		public class NetworkException : Exception
		{
			public NetworkException(Exception inner) : base(inner.Message, inner)
			{
			}
		}

		public class ProtocolException : Exception
		{
			public ProtocolException(string message) : base(message)
			{
			}
		}

		static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		public string URL { get; set; }
		public int TimeoutMilis { get; set; } = 100000;

		public BaseClient(string url)
		{
			URL = url;
		}

		/// <summary>
		/// Returns true when the error is handled; the call then gives the type's default value.
		/// </summary>
		public virtual bool HandleServerError(string result, string msg) => false;

		protected virtual void WrongEndpointHandler()
		{
		}

		protected virtual Task WrongEndpointHandlerAsync() => Task.CompletedTask;

		protected T SendCommand<T>(CommandBuilder command)
		{
			var answer = Read(Post(command));
			if (IsWrongEndpoint(answer))
			{
				WrongEndpointHandler();
				answer = Read(Post(command));
			}
			CheckError(answer);
			return ToValue<T>(answer);
		}

		protected async Task<T> SendCommandAsync<T>(CommandBuilder command) => ToValue<T>(await SendCommandXmlAsync(command).ConfigureAwait(false));

		protected async Task<XElement> SendCommandXmlAsync(CommandBuilder command)
		{
			var answer = await PostAsync(command).ConfigureAwait(false);
			if (IsWrongEndpoint(answer))
			{
				await WrongEndpointHandlerAsync().ConfigureAwait(false);
				answer = await PostAsync(command).ConfigureAwait(false);
			}
			CheckError(answer);
			return answer;
		}

		/// <summary>
		/// Runs the command in the background; a failure goes to errorhandler with the error
		/// answer (or null when there was none), a success to callback.
		/// </summary>
		protected void BeginSendCommand<T>(CommandBuilder command, Action<Exception, XElement> errorhandler, Action<T> callback)
		{
			Task.Run(async () =>
			{
				T result;
				try
				{
					result = await SendCommandAsync<T>(command).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					errorhandler?.Invoke(e, (e as ServerException)?.Xml);
					return;
				}
				callback?.Invoke(result);
			});
		}

		protected void BeginSendCommandBoxed(CommandBuilder command, Action<Exception, XElement> errorhandler, Action callback)
		{
			BeginSendCommand<XElement>(command, errorhandler, x => callback?.Invoke());
		}

		HttpRequestMessage Request(CommandBuilder command) => new HttpRequestMessage(HttpMethod.Post, URL)
		{
			Content = new StringContent(command.ToXml().ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
		};

		HttpResponseMessage Post(CommandBuilder command)
		{
			try
			{
				using (var cancel = new CancellationTokenSource(TimeoutMilis))
					return Http.Send(Request(command), cancel.Token);
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
			{
				throw new NetworkException(e);
			}
		}

		async Task<XElement> PostAsync(CommandBuilder command)
		{
			try
			{
				using (var cancel = new CancellationTokenSource(TimeoutMilis))
				using (var response = await Http.SendAsync(Request(command), cancel.Token).ConfigureAwait(false))
					return Parse(response, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
			{
				throw new NetworkException(e);
			}
		}

		static XElement Read(HttpResponseMessage response)
		{
			using (response)
			using (var reader = new StreamReader(response.Content.ReadAsStream()))
				return Parse(response, reader.ReadToEnd());
		}

		static XElement Parse(HttpResponseMessage response, string body)
		{
			if (!body.TrimStart().StartsWith("<"))
				throw new ProtocolException($"The service answered {(int)response.StatusCode} with no XML");
			return XElement.Parse(body);
		}

		static bool IsWrongEndpoint(XElement answer) => answer.Name == "Error" && (string)answer.Attribute("Result") == "WrongEndpoint";

		void CheckError(XElement answer)
		{
			if (answer.Name != "Error")
				return;
			var result = (string)answer.Attribute("Result");
			var message = (string)answer.Attribute("Message");
			if (!HandleServerError(result, message))
				throw new ServerException(result, message, answer);
		}

		static T ToValue<T>(XElement answer) => answer.Name == "Error" ? default(T)
			: typeof(T) == typeof(XElement) ? (T)(object)answer : RpcSerializer.Deserialize<T>(answer);
	}
}
