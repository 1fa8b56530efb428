namespace Common.DependencyServices
{
	/// <summary>
	/// Sign-in through an external identity provider, which returns to the app on its own URL scheme.
	/// </summary>
	public static class LoginAuthenticator
	{
		/// <summary>
		/// The address the provider sends the user back to, e.g. "calbedex://login".
		/// </summary>
		public static string GetCallbackUrl(string scheme) => scheme + "://login";
	}
}
