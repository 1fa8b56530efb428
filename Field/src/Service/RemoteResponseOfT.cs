namespace Field.Service
{
	/// <summary>
	/// A RemoteResponse that carries a value; Value is meaningful only when Result reports success.
	/// </summary>
	public class RemoteResponse<T> : RemoteResponse
	{
		public T Value { get; set; }
	}
}
