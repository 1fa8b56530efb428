namespace BIMProxy
{
	public class ViewBuildingTransform
	{
		public int ID { get; set; }
		/// <summary>
		/// How site coordinates lie on the earth, read by GisTransformHelper, e.g.
		/// "epsg=25832;origin=512300.5,6171200.25;rotation=12.5;scale=1;height=4.2".
		/// </summary>
		public string GISTransform { get; set; }
	}
}
