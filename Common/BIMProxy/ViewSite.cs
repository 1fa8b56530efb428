namespace BIMProxy
{
	public class ViewSite
	{
		public int ID { get; set; }
		public bool IsMetric { get; set; } = true;
		/// <summary>
		/// The element property that holds the element's own id in the model.
		/// </summary>
		public string ElementIDProperty { get; set; }
	}
}
