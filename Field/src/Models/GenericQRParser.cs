/*
 * Turns scanned QR text into a room, zone or 3D element group landing-page object when it is a
 * landing-page code. Otherwise it returns a drawing link, or null when the text is neither.
 * Landing-page fields sit at fixed positions after splitting, with the type name at index 2.
 */
using System;

namespace Field.Models
{
	public class GenericQRParser
	{
		private const string	UNIQUE_SEPARATOR	= "|?";
		private const string	LANDING_PAGE		= "LandingPage";

		public static object ParseQR(string qrValue)
		{
			// Empty segments are dropped, so a blank field shifts all the later positions.
			string[] split = qrValue.Split(new string[] { UNIQUE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
			if(split[0] == LANDING_PAGE) {
				switch ((QrCodeType)Enum.Parse(typeof(QrCodeType), split[2])) {
					case QrCodeType.Room:		return new RoomLandingPageQRObject(split);
					case QrCodeType.Zone:		return new ZoneLandingPageQRObject(split);
					case QrCodeType.Element3D:	return new ElementGroupLandingPageQRObject(split);
				}
			}

			// Landing-page codes of other types also fall through to URL parsing.
			return DrawingQRObject.Parse(qrValue);
		}
	}
}
