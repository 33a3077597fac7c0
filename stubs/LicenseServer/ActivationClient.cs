// Stand-in for the vendor's licence activation server. No such server can be reached here, so
// every activation is refused: Activate returns false with the server's refusal message.
namespace LicenseServer
{
	public static class ActivationClient
	{
		public static bool Activate(string productName, string licenceKey, out string message)
		{
			message = "The licence key was not accepted by the activation server.";
			return false;
		}
	}
}
