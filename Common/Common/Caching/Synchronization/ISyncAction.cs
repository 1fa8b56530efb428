using System;

namespace Common.Caching.Synchronization
{
	/// <summary>
	/// What the outbox needs of a queued action, whatever data it carries.
	/// </summary>
	public interface ISyncAction
	{
		int ActionID { get; set; }
		int ObjectID { get; set; }
		string ObjectGuid { get; set; }
		string Auth { get; set; }
		DateTime Created { get; set; }
		bool Failed { get; set; }
		string ErrorMessage { get; set; }
		string ErrorCode { get; set; }
		int Attempts { get; set; }

		event EventHandler ProcessSucceeded;
		event EventHandler<Exception> ProcessFailed;

		/// <summary>
		/// Sends the action; the end is told by ProcessSucceeded or ProcessFailed.
		/// </summary>
		void Process();
	}
}
