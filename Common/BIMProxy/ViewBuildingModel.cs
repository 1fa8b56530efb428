using System;
using System.Collections.Generic;

namespace BIMProxy
{
	/// <summary>
	/// An uploaded model file of a building; its fragments are the drawings made from it.
	/// </summary>
	public class ViewBuildingModel
	{
		public int Revision { get; set; }
		public string FileName { get; set; }
		public string UploadedByUserEMail { get; set; }
		public DateTime? UploadedDate { get; set; }
		public List<ViewBuildingModelFragment> Fragments { get; set; } = new List<ViewBuildingModelFragment>();
	}
}
