using System;
using CalbedexShared.RPC;
using SQLite;

namespace Common.Caching.Synchronization
{
	/// <summary>
	/// A queued change that the outbox stores as a row (its public properties are the columns)
	/// and sends when online. Data is kept serialized in DataSerialized; that text is made once and
	/// reused for later saves until ResetSerialized.
	/// </summary>
	public abstract class SyncAction<T> : ISyncAction
	{
		string serialized;
		T data;
		bool hasData;

		[PrimaryKey, AutoIncrement]
		public int ActionID { get; set; }

		/// <summary>
		/// The server ID of the object; 0 while it is new.
		/// </summary>
		[Indexed]
		public int ObjectID { get; set; }

		[Indexed]
		public string ObjectGuid { get; set; }

		public string Auth { get; set; }

		public DateTime Created { get; set; }

		/// <summary>
		/// The server refused the action; it is not sent again until errors are cleared.
		/// </summary>
		public bool Failed { get; set; }

		public string ErrorMessage { get; set; }

		public string ErrorCode { get; set; }

		public int Attempts { get; set; }

		public string DataSerialized
		{
			get
			{
				if (serialized == null && hasData)
				{
					serialized = CacheSerializer.Serialize(data);
				}
				return serialized;
			}
			set
			{
				serialized = value;
				data = default(T);
				hasData = false;
			}
		}

		[Ignore]
		public T Data
		{
			get
			{
				if (!hasData)
				{
					data = CacheSerializer.Deserialize<T>(serialized);
					hasData = true;
				}
				return data;
			}
			set
			{
				data = value;
				hasData = true;
				serialized = null;
			}
		}

		[Ignore]
		public virtual string ActionName => GetType().Name;

		public event EventHandler ProcessSucceeded;

		public event EventHandler<Exception> ProcessFailed;

		public abstract void Process();

		/// <summary>
		/// Makes the next save serialize Data again, after Data was changed in place.
		/// </summary>
		public void ResetSerialized()
		{
			if (!hasData)
			{
				// Read it first, so the text is not lost.
				var _ = Data;
			}
			serialized = null;
		}

		protected void DispatchProcessSucceededEvent()
		{
			ErrorMessage = null;
			ErrorCode = null;
			ProcessSucceeded?.Invoke(this, EventArgs.Empty);
		}

		protected void DispatchProcessFailedEvent(Exception e)
		{
			if (e is BaseClient.ServerException server)
			{
				ErrorCode = server.ResultCode;
				ErrorMessage = server.Message;
			}
			else
			{
				ErrorCode = null;
				ErrorMessage = e?.Message;
			}
			ProcessFailed?.Invoke(this, e ?? new Exception(ActionName + " failed"));
		}
	}
}
