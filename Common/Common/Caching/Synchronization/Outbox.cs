using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CalbedexShared.RPC;
using Common.DependencyServices;
using Common.Models;
using Field.Caching.Synchronization;

namespace Common.Caching.Synchronization
{
	/// <summary>
	/// The queue of one kind of action. Actions are rows in the outbox database, so they survive a
	/// restart; Fire sends them one by one, oldest first, while the device is online. A sent action
	/// leaves the queue; one the server refuses stays, marked Failed, until errors are cleared.
	/// </summary>
	public class Outbox<T> where T : class, ISyncAction, new()
	{
		static readonly object InstanceLock = new object();
		static Outbox<T> instance;

		/// <summary>
		/// How long one action may take to report back.
		/// </summary>
		static readonly TimeSpan ProcessTimeout = TimeSpan.FromMinutes(35);

		/// <summary>
		/// Pauses before the second and third try of an action that failed for lack of network.
		/// </summary>
		static readonly TimeSpan[] RetryDelays = { TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5) };

		readonly object sync = new object();
		readonly ExtendedSQLiteConnection database;
		readonly string databasePath;
		readonly List<T> actions;
		readonly HashSet<string> processing = new HashSet<string>();
		bool fireAgain;

		public static Outbox<T> Instance
		{
			get
			{
				lock (InstanceLock)
				{
					// A new data folder (another app start in the same process) gets its own queue.
					if (instance == null || instance.databasePath != OutboxExtensions.OutboxDatabasePath)
					{
						instance = new Outbox<T>();
					}
					return instance;
				}
			}
		}

		protected Outbox()
		{
			database = OutboxExtensions.Database;
			databasePath = database.DatabasePath;
			actions = database.Execute(db =>
			{
				db.CreateTable<T>();
				return db.Table<T>().ToList().OrderBy(a => a.ActionID).ToList();
			});
		}

		/// <summary>
		/// Raised when an action is added, removed or changes state; the argument is that action.
		/// </summary>
		public event EventHandler<T> Changed;

		/// <summary>
		/// Raised for each action the server accepted, after it left the queue.
		/// </summary>
		public event EventHandler<T> Sent;

		/// <summary>
		/// Raised when a send run ends.
		/// </summary>
		public event EventHandler Finished;

		/// <summary>
		/// True while a send run is going on.
		/// </summary>
		public bool Updating { get; private set; }

		#region Queue

		/// <summary>
		/// Stores the action at the end of the queue, with the signed-in user's auth.
		/// </summary>
		public void AddAction(T action)
		{
			if (action == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(action.ObjectGuid))
			{
				action.ObjectGuid = Guid.NewGuid().ToString();
			}
			if (string.IsNullOrEmpty(action.Auth))
			{
				action.Auth = UserData.Auth;
			}
			if (action.Created == default(DateTime))
			{
				action.Created = DateTime.Now;
			}
			action.ActionID = 0;

			lock (sync)
			{
				database.Execute(db => db.Insert(action));
				actions.Add(action);
			}
			RaiseChanged(action);
		}

		/// <summary>
		/// Replaces any queued action for the same object and starts sending.
		/// </summary>
		public void CommitAction(T action)
		{
			DeleteAction(action.ObjectGuid);
			AddAction(action);
			Fire();
		}

		public void DeleteAction(string objectGuid)
		{
			if (string.IsNullOrEmpty(objectGuid))
			{
				return;
			}
			DeleteAction(a => a.ObjectGuid == objectGuid);
		}

		public void DeleteAction(Func<T, bool> predicate)
		{
			List<T> removed;
			lock (sync)
			{
				removed = actions.Where(predicate).ToList();
				foreach (var action in removed)
				{
					Remove(action);
				}
			}
			removed.ForEach(RaiseChanged);
		}

		public T GetAction(string objectGuid)
		{
			if (string.IsNullOrEmpty(objectGuid))
			{
				return null;
			}
			lock (sync)
			{
				return actions.LastOrDefault(a => a.ObjectGuid == objectGuid);
			}
		}

		/// <summary>
		/// The action for an object the server knows (ID above 0), or null.
		/// </summary>
		public T GetAction(int objectID)
		{
			if (objectID <= 0)
			{
				return null;
			}
			lock (sync)
			{
				return actions.LastOrDefault(a => a.ObjectID == objectID);
			}
		}

		public List<T> GetActions(Func<T, bool> predicate)
		{
			lock (sync)
			{
				return actions.Where(predicate).ToList();
			}
		}

		public List<T> GetAllActions()
		{
			lock (sync)
			{
				return actions.ToList();
			}
		}

		/// <summary>
		/// The actions of the open project (all of them for actions that carry no project).
		/// </summary>
		public List<T> GetProjectActions()
		{
			var projectID = Field.Services.WS.ProjectID;
			return GetActions(a => !(a is IFieldSyncAction fieldAction) || fieldAction.ProjectID == projectID);
		}

		public int GetProjectCount()
		{
			return GetProjectActions().Count;
		}

		/// <summary>
		/// The server IDs of the objects with queued actions.
		/// </summary>
		public List<int> GetAllActionIDs()
		{
			return GetActions(a => a.ObjectID > 0).Select(a => a.ObjectID).Distinct().ToList();
		}

		public bool ContainsAction(string objectGuid)
		{
			return GetAction(objectGuid) != null;
		}

		public bool ContainsAction(int objectID)
		{
			return GetAction(objectID) != null;
		}

		/// <summary>
		/// True while the action is waiting in, or going through, the current send run.
		/// </summary>
		public bool IsProcessing(string objectGuid)
		{
			lock (sync)
			{
				return objectGuid != null && processing.Contains(objectGuid);
			}
		}

		public bool IsProcessing(int objectID)
		{
			return IsProcessing(GetAction(objectID)?.ObjectGuid);
		}

		/// <summary>
		/// True when the server refused the queued action for the object.
		/// </summary>
		public bool IsRejected(int objectID)
		{
			return GetAction(objectID)?.Failed == true;
		}

		/// <summary>
		/// Gives every queued action the auth of the user now signed in.
		/// </summary>
		public void UpdateAuth()
		{
			var auth = UserData.Auth;
			lock (sync)
			{
				foreach (var action in actions)
				{
					action.Auth = auth;
					Save(action);
				}
			}
		}

		#endregion

		#region Sending

		/// <param name="clearErrors">Send refused actions again too</param>
		/// <param name="isNewRecord">False when nothing was just added: Changed is raised for every queued action now</param>
		/// <param name="failOnTimeout">An action that does not report back in time is marked Failed, not retried</param>
		public void Fire(bool clearErrors = false, bool isNewRecord = true, bool failOnTimeout = true)
		{
			if (clearErrors)
			{
				lock (sync)
				{
					foreach (var action in actions.Where(a => a.Failed))
					{
						action.Failed = false;
						Save(action);
					}
				}
			}
			if (clearErrors || !isNewRecord)
			{
				GetAllActions().ForEach(RaiseChanged);
			}

			lock (sync)
			{
				if (Updating)
				{
					// The running send picks up what was added since.
					fireAgain = true;
					return;
				}
				Updating = true;
			}

			Task.Run(() => Run(failOnTimeout));
		}

		async Task Run(bool failOnTimeout)
		{
			try
			{
				bool again;
				do
				{
					lock (sync)
					{
						fireAgain = false;
					}
					if (!IsOnline())
					{
						break;
					}

					List<T> pending;
					lock (sync)
					{
						pending = actions.Where(a => !a.Failed).ToList();
						pending.ForEach(a => processing.Add(a.ObjectGuid));
					}
					// Listeners show these as being sent.
					pending.ForEach(RaiseChanged);

					var stopped = false;
					foreach (var action in pending)
					{
						bool queued;
						lock (sync)
						{
							queued = actions.Contains(action);
						}
						if (queued && !await Send(action, failOnTimeout))
						{
							// Later actions wait, so they reach the server in order.
							stopped = true;
							break;
						}
						lock (sync)
						{
							processing.Remove(action.ObjectGuid);
						}
					}

					lock (sync)
					{
						processing.Clear();
						again = fireAgain && !stopped;
					}
					if (stopped)
					{
						// The ones left wait for the next run.
						GetActions(a => !a.Failed && pending.Contains(a)).ForEach(RaiseChanged);
					}
				}
				while (again);
			}
			catch (Exception e)
			{
				Common.Utilities.CalbedexUtil.ReportError(e);
			}
			finally
			{
				lock (sync)
				{
					processing.Clear();
					Updating = false;
				}
				RaiseFinished();
			}
		}

		/// <summary>
		/// Sends one action, trying again while the network fails. Gives false when it could not
		/// be sent for lack of network (the run stops); true when it was sent or refused.
		/// </summary>
		async Task<bool> Send(T action, bool failOnTimeout)
		{
			for (var attempt = 0; ; attempt++)
			{
				var error = await Perform(action);
				lock (sync)
				{
					if (!actions.Contains(action))
					{
						// Deleted while it was being sent.
						return true;
					}
				}

				if (error == null)
				{
					lock (sync)
					{
						Remove(action);
					}
					RaiseSent(action);
					RaiseChanged(action);
					return true;
				}

				action.Attempts++;
				var timedOut = error is TimeoutException;
				if (timedOut)
				{
					action.ErrorMessage = error.Message;
				}

				if (IsTransient(error) && !(timedOut && failOnTimeout))
				{
					if (attempt < RetryDelays.Length && IsOnline())
					{
						SaveLocked(action);
						RaiseChanged(action);
						await Task.Delay(RetryDelays[attempt]);
						continue;
					}
					SaveLocked(action);
					return false;
				}

				action.Failed = true;
				SaveLocked(action);
				RaiseChanged(action);
				return true;
			}
		}

		/// <summary>
		/// Runs the action's Process and waits for its report; null means it succeeded.
		/// </summary>
		static async Task<Exception> Perform(T action)
		{
			var done = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
			EventHandler succeeded = (s, e) => done.TrySetResult(null);
			EventHandler<Exception> failed = (s, e) => done.TrySetResult(e ?? new Exception("Failed"));
			action.ProcessSucceeded += succeeded;
			action.ProcessFailed += failed;
			try
			{
				action.Process();
			}
			catch (Exception e)
			{
				action.ErrorMessage = e.Message;
				done.TrySetResult(e);
			}

			var finished = await Task.WhenAny(done.Task, Task.Delay(ProcessTimeout));
			action.ProcessSucceeded -= succeeded;
			action.ProcessFailed -= failed;
			return finished == done.Task ? done.Task.Result : new TimeoutException("The request timed out");
		}

		/// <summary>
		/// Errors of the network rather than of the action: it is tried again later.
		/// </summary>
		static bool IsTransient(Exception error)
		{
			for (var e = error; e != null; e = e.InnerException)
			{
				if (e is BaseClient.ServerException || e is BaseClient.ProtocolException)
				{
					return false;
				}
				if (e is BaseClient.NetworkException || e is HttpRequestException || e is OperationCanceledException || e is TimeoutException ||
					e is IOException || e is WebException || e is System.Net.Sockets.SocketException)
				{
					return true;
				}
			}
			return !IsOnline();
		}

		static bool IsOnline()
		{
			try
			{
				return DependencyServiceFactory.AppUtils.IsInternetAvailable();
			}
			catch (Exception)
			{
				return true;
			}
		}

		#endregion

		#region Storage and events

		void Remove(T action)
		{
			actions.Remove(action);
			processing.Remove(action.ObjectGuid);
			if (action.ActionID > 0)
			{
				database.Execute(db => db.Delete<T>(action.ActionID));
			}
		}

		void Save(T action)
		{
			if (action.ActionID > 0 && actions.Contains(action))
			{
				database.Execute(db => db.Update(action));
			}
		}

		void SaveLocked(T action)
		{
			lock (sync)
			{
				Save(action);
			}
		}

		void RaiseChanged(T action)
		{
			Raise(Changed, action);
		}

		void RaiseSent(T action)
		{
			Raise(Sent, action);
		}

		void RaiseFinished()
		{
			var handlers = Finished;
			if (handlers == null)
			{
				return;
			}
			foreach (EventHandler handler in handlers.GetInvocationList())
			{
				try
				{
					handler(this, EventArgs.Empty);
				}
				catch (Exception e)
				{
					Common.Utilities.CalbedexUtil.ReportError(e);
				}
			}
		}

		void Raise(EventHandler<T> handlers, T action)
		{
			if (handlers == null)
			{
				return;
			}
			foreach (EventHandler<T> handler in handlers.GetInvocationList())
			{
				try
				{
					handler(this, action);
				}
				catch (Exception e)
				{
					Common.Utilities.CalbedexUtil.ReportError(e);
				}
			}
		}

		#endregion
	}
}
