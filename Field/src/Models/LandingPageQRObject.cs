/*
 * Base for landing-page QR results, carrying the project ID parsed from the code.
 */
namespace Field.Models
{
	public class LandingPageQRObject
	{
		public int ProjectID;
	}
}
