namespace Common.Models
{
	/// <summary>
	/// The two counts of a safety counter: red (unsafe) and green (safe).
	/// </summary>
	public class RedGreenCounterValue
	{
		public RedGreenCounterValue(int redCountValue, int greenCountValue)
		{
			RedCountValue = redCountValue;
			GreenCountValue = greenCountValue;
		}

		public int RedCountValue { get; set; }

		public int GreenCountValue { get; set; }
	}
}
