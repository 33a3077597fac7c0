// Stand-in for the mail library's client settings: the IMAP security modes and the OAuth credential.
using System.Net;

namespace Aspose.Email.Clients
{
	public enum SecurityOptions
	{
		SSLExplicit,
		SSLImplicit
	}

	// An OAuth access token in place of a password; the EWS stand-in has no token service, so it refuses it.
	public class OAuthNetworkCredential : NetworkCredential
	{
		public OAuthNetworkCredential(string accessToken)
		{
		}
	}
}
