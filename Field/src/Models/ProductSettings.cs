/*
 * Holds the global product choice; the display name depends only on whether it is the free viewer.
 */
namespace Field.Models
{
	internal static class ProductSettings
	{
		public static Product Product;

		public static bool IsFreeBIM => Product == Product.FreeBim;
		public static string ProductName => !IsFreeBIM ? "Calbedex Field" : "Calbedex BIM Viewer";
	}
}
