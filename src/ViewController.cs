/*
 * Signs in to Exchange Web Services with either a stored user name and password or an OAuth token
 * from interactive sign-in. It then tries a fixed list of regional EWS endpoints in order and
 * keeps the first one for which a client is created. The client, endpoint URL, credentials and
 * mailbox info go into the controller's shared fields for later steps.
 */
using System;
using AppKit;
using Foundation;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Aspose.Email.Mapi;
using MailKit.Net.Imap;
using MailKit;
using MailKit.Search;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using System.Threading.Tasks;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Signs in to EWS with the mode set by iExportType: 11 uses the stored IMAPEmail and
		/// IMAPPass, any other value uses interactive Microsoft sign-in. Returns 1 when the mailbox
		/// info is still missing after an exception; otherwise 0, and iAsyncThreadRet is always set to 1.
		/// </summary>
		public async Task<int> Tab2EWS_Login()
		{
			try
			{
				// A nonzero protocol setting is narrowed to TLS 1.2, while zero (the system
				// default) is left alone.
				if (ServicePointManager.SecurityProtocol != 0)
				{
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				}
				// Each sign-in starts without the last run's client, so a failed one fails.
				Client = null;
				// Clearing this lets the outer catch tell whether mailbox info was fetched during
				// this run.
				mailboxInfo = null;
				NetworkCredential networkCredential = null;
				List<string> list;
				if (iExportType != 11)
				{					
					Microsoft.Identity.Client.IPublicClientApplication app2 = Microsoft.Identity.Client.PublicClientApplicationBuilder.Create("00000000-0000-0000-0000-000000000000")
							.WithRedirectUri("https://localhost:80")
							.WithAuthority(Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, "common", true)
							.Build();
					string[] scope = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };
					// The access token is wrapped as an OAuth credential, and the client
					// application is kept in a field.
					var tmpTok = await app2.AcquireTokenInteractive(scope).ExecuteAsync();
					var lx = tmpTok.AccessToken;
					credentialsTarget = new Aspose.Email.Clients.OAuthNetworkCredential(lx);
					publicClientAppBkpTarget = app2; 					
				}
				else
				{					
					// The domain is empty, so only the stored address and password identify the
					// user.
					networkCredential = new NetworkCredential(IMAPEmail, IMAPPass, "");					
				}
				list = new List<string>();
				list.Add("https://outlook.office365.com/EWS/Exchange.asmx");
				list.Add("https://outlook.office.de/EWS/Exchange.asmx");
				list.Add("https://partner.outlook.cn/EWS/Exchange.asmx");
				list.Add("https://outlook-dod.office365.us/EWS/Exchange.asmx");
				list.Add("https://outlook.office365.us/EWS/Exchange.asmx"); 
				list.Add("https://webmail.apps.mil/EWS/Exchange.asmx");

				// A failure at one URL is logged and the next is tried. For example, if the first
				// two URLs throw, the stored endpoint is the partner.outlook.cn one at index 2.
				int index = 0;
				while (index < list.Count)
				{
					try
					{
						if (iExportType != 11)
						{
							Client = EWSClient.GetEWSClient(list[index], credentialsTarget);
						}
						else
						{
							Client = EWSClient.GetEWSClient(list[index], networkCredential);
						}						
						strOffice365URINameTarget = list[index];
						break;
					}
					catch (Exception ex)
					{
						string text2 = string.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + text2 + " in VC.T2EWSL.01");
					}
					index++;
				}
				Client.UseSlashAsFolderSeparator = true;
				// Mailbox info is requested for IMAPEmail in both modes, and any exception here
				// goes to the outer catch.
				mailboxInfo = Client.GetMailboxInfo(IMAPEmail);				
				if (Client == null)
				{
					iAsyncThreadRet = 1;
					return 1;
				}
			}
			catch (Exception ex2)
			{
				string text3 = string.Format("{0} exception caught", ex2);
				Log.WriteErrorLog(" " + text3 + " in VC.T2EWSL.02");
				// Once mailbox info is set, an exception falls through to the return of 0.
				if (mailboxInfo == null)
				{
					iAsyncThreadRet = 1;
					return 1;
				}
			}
			iAsyncThreadRet = 1;
			return 0;
		}

	}
}
