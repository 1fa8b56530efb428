/*
 * Accepts scanned text as a drawing check link only when it is a valid URL; other text, or an
 * exception during validation, gives null.
 */
using Common.Utilities;

namespace Field.Models
{
	public class DrawingQRObject
	{
		public string DrawingCheckURL;

		public static DrawingQRObject Parse(string qrString)
		{
			DrawingQRObject qrObject = null;
			try {
				bool validUrl = Common.Utilities.Utilities.IsValidUrl(qrString);
				if (validUrl) {
					qrObject = new DrawingQRObject { DrawingCheckURL = qrString };
				}
			} catch { }
			return qrObject;
		}
	}
}
