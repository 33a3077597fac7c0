/*
 * Export helpers for a view controller that is split over several files. FMove wraps a staged
 * contacts file in a `<contacts>` root element, which carries the run's summed count, and then
 * deletes the staged file. IMAPAppendAlert lets the user choose what happens after a failed save,
 * and may rebuild the shared `imapClient`. The CSV writers share the one `csvWriter`: a header
 * method starts a file, and each row method must emit its fields in that header's column order
 * before ending the record. GetEmailCSVString instead returns its row as a string. WaterMarkPdf
 * stamps text on every page of a PDF and puts the stamped copy in place of the original.
 */
using System;
using AppKit;
using System.IO;
using System.Data;
using System.Collections.Generic;

using Foundation;
using System.Threading;

using CoreGraphics;



using NReco.Csv;
using Aspose.Email.Mapi;
using Aspose.Email.Clients.Exchange;

using Aspose.Email;
using Aspose.Email.Clients.Imap;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.IO.Font;
using iText.Kernel.Font;
using iText.Kernel.Colors;
using iText.Kernel.Pdf.Extgstate;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;

namespace MacMBoxExport
{
	// MAIN ViewController
	public partial class ViewController : NSViewController
	{
		// OUR FUNCTIONS ########################################################################
		public void FMove(String source, String destination)
		{
			// Any exception during open, copy or delete is logged with the code FM01 and
			// swallowed, so callers get no signal of failure; the source is deleted only if the
			// whole copy finished.
			try
			{
				// 2^19 = 524288 bytes (512 KiB) serves as both the copy buffer size and the
				// FileStream buffer size; Math.Pow returns a double, hence the int casts.
				var totalBytes = Math.Pow(2, 19);
				byte[] buffer = new byte[(int)totalBytes];
				// FileShare.None keeps any other handle from opening the source while it is being
				// copied.
				using (FileStream fs = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.None, (int)totalBytes)) { 
					using (BinaryReader br = new BinaryReader(fs)) { 
						// FileMode.Create truncates a destination that already exists, so no bytes
						// of an older file remain.
						using (FileStream fs1 = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, (int)totalBytes))
						{ 
							using (BinaryWriter bw = new BinaryWriter(fs1))
							{
								// The root element carries the run's contact count (the sum over
								// the sources). The source bytes are copied after it unchanged,
								// with no re-encoding.
								string newline = "<contacts xml:space=\"preserve\" elementCount=\"" + System.Linq.Enumerable.Sum(TotContactCountList) + "\"" + ">";
								bw.Write(System.Text.Encoding.UTF8.GetBytes(newline));
								// Each pass reads up to 524288 bytes, and Read returns 0 only at
								// end of stream; a 1,200,000-byte source takes reads of 524288,
								// 524288 and 151424, then a fourth read returns 0.
								while (true) { 
									int read = br.Read(buffer, 0, (int)totalBytes);
									if (read == 0) {
										break; 
									} 
									// Only the `read` bytes are written, so the last partial chunk
									// does not carry stale bytes left over in the buffer from the
									// previous pass.
									bw.Write(buffer, 0, (int)read);
								}

								string newline1;
								newline1 = "</contacts>";
								// The output is the opening tag, then the source bytes, then this
								// closing tag, all in that order.
								bw.Write(System.Text.Encoding.UTF8.GetBytes(newline1));
							} 
						} 
					}
				}
			
				// This runs after every using block has closed both streams, which releases the
				// FileShare.None lock on the source.
				File.Delete(source);
			}
			catch (Exception e)
			{
				var errMsg = String.Format("{0} exception caught", e);				
				Log.WriteErrorLog(" " + errMsg + " FM01");
			}
		}

		/// <summary>
		/// Shown modally after a failed save; callers learn the outcome from
		/// IMAPAppendAlertReturnFlag (1 after Abort or Ignore, 0 after a rebuilt client or an outer
		/// failure) and from SkipFile.
		/// </summary>
		public void IMAPAppendAlert()
		{
			try
			{
				string message;
				message = "Some problem encountered while saving the message, Connection lost. Try Again?";
				NSAlert alert = new NSAlert()
				{
					AlertStyle = NSAlertStyle.Warning,
					Icon = NSImage.ImageNamed(NSImageName.Caution),
					InformativeText = message,
					MessageText = "Message Saving failed"
				};

				alert.AddButton("Abort");
				alert.AddButton("Retry");
				alert.AddButton("Ignore");

				// RunModal returns 1000 for the first added button, 1001 for the second and 1002
				// for the third, so these map to Abort, Retry and Ignore.
				var getVal = alert.RunModal();

				if (getVal == 1000)
				{
					// Abort sets SkipFile as well as the flag; Ignore sets only the flag.
					SkipFile = true;
					IMAPAppendAlertReturnFlag = 1;
				}

				if (getVal == 1001) // Trying to reconnect to same server with creation an object again
				{

					// The old client is disposed before the new one is built; if construction
					// throws, the inner catch only logs, and the flag keeps the value it had
					// before.
					imapClient.Dispose();
					int portNumberOldStd = 993;
					// The port comes from IMAPPort, which only the IMAP type sets; Gmail and Yahoo keep
					// 993. A port that is not an integer throws into the outer catch, which sets the flag to 0.
					if (IMAPPort.Length > 0)
						portNumberOldStd = int.Parse(IMAPPort);
					try
					{
						// Export types 10, 11, 12 and 15 replace IMAPHost with a constant host and
						// force port 993, and types 11 and 15 share the same host; any other type
						// keeps IMAPHost and the parsed port.
						if (this.iExportType == 10)
						{
							portNumberOldStd = 993;
							IMAPHost = Constants.GMAIL_HOST;
						}
						if (this.iExportType == 11)
						{
							portNumberOldStd = 993;
							IMAPHost = Constants.OUTLOOK_HOST;
						}
						if (this.iExportType == 12)
						{
							portNumberOldStd = 993;
							IMAPHost = Constants.YAHOO_HOST;
						}
						if (this.iExportType == 15)
						{
							portNumberOldStd = 993;
							IMAPHost = Constants.OUTLOOK_HOST;
						}
						imapClient = new Aspose.Email.Clients.Imap.ImapClient(IMAPHost, portNumberOldStd, IMAPEmail, IMAPPass);
						// A 40000 ms timeout is 40 seconds; implicit SSL starts TLS as soon as the
						// connection opens, as port 993 expects.
						imapClient.Timeout = 40000;
						imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.SSLImplicit;
						// The flag is reset to 0 only once the new client has been fully
						// configured.
						IMAPAppendAlertReturnFlag = 0;
					}
					catch(Exception ex)
					{
						var errMessage = String.Format("{0} exception caught", ex);
						Log.WriteErrorLog(" " + errMessage + " in VC.IAA01");
					}
				}

				if (getVal == 1002)
				{
					IMAPAppendAlertReturnFlag = 1;
				}
			}
			catch (Exception e)
			{
				var errMessage = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + errMessage + " in VC.IAA02");
				// An outer failure, for example a port that will not parse, also leaves the flag
				// at 0.
				IMAPAppendAlertReturnFlag = 0;
			}
		}

		/// <summary>
		/// Builds one line from delivery time, subject, body, sender, To and Cc. Each value is
		/// wrapped in double quotes and followed by a comma, so the line ends with a trailing
		/// comma. It does not write through csvWriter.
		/// </summary>
		string GetEmailCSVString(MapiMessage mapiMessageItem)
		{
			string csvString = String.Empty;
			try
			{
				char a = '"';
				char b = ',';

				// Each property has its own try, so a failing getter yields an empty quoted field
				// `""` and does not abort the row.
				try
				{
					DateTime delTime = mapiMessageItem.DeliveryTime;
					// DateTime.ToString() uses the current culture's format, so this column's text
					// changes with the machine's locale.
					csvString = csvString + a.ToString() + delTime.ToString() + a.ToString() + b.ToString();
				}
				catch
				{
					csvString = csvString + a.ToString() + a.ToString() + b.ToString();
				}
				try
				{
					// Concatenating a null string in C# adds nothing, so a null subject gives an
					// empty quoted field.
					csvString = csvString + a.ToString() + mapiMessageItem.Subject + a.ToString() + b.ToString();
				}
				catch
				{
					csvString = csvString + a.ToString() + a.ToString() + b.ToString();
				}

				try
				{
					string bodyToUse = mapiMessageItem.Body;
					// Only the body has its quotes doubled: `say "yes"` becomes `"say ""yes"""`; a
					// null body throws here, and the catch writes an empty field instead.
					bodyToUse = bodyToUse.Replace("\"", "\"\"");
					
					csvString = csvString + a.ToString() + bodyToUse + a.ToString() + b.ToString();
				}
				catch
				{
					csvString = csvString + a.ToString() + a.ToString() + b.ToString();
				}

				try
				{
					csvString = csvString + a.ToString() + mapiMessageItem.SenderEmailAddress + a.ToString() + b.ToString();
				}
				catch
				{
					csvString = csvString + a.ToString() + a.ToString() + b.ToString();
				}

				try
				{
					csvString = csvString + a.ToString() + mapiMessageItem.DisplayTo + a.ToString() + b.ToString();
				}
				catch
				{
					csvString = csvString + a.ToString() + a.ToString() + b.ToString();
				}

				try
				{
					csvString = csvString + a.ToString() + mapiMessageItem.DisplayCc + a.ToString() + b.ToString();
				}
				catch
				{
					csvString = csvString + a.ToString() + a.ToString() + b.ToString();
				}
			}
			catch
			{
				
			}
			return csvString;
		}

		/// <summary>
		/// Writes 10 header columns and ends the record; the rows written under this header need to
		/// follow the same column order.
		/// </summary>
		public void WriteCSVHeaderEmail()
		{
			try
			{
				csvWriter.WriteField("Date");
				csvWriter.WriteField("Subject");
				csvWriter.WriteField("Body1");
				csvWriter.WriteField("Body2");
				csvWriter.WriteField("Body3");
				csvWriter.WriteField("From:");
				csvWriter.WriteField("To:");
				csvWriter.WriteField("CC:");
				csvWriter.WriteField("Attachments:");
				csvWriter.WriteField("Attachments Path:");
				csvWriter.NextRecord();
			}
			catch (Exception e)
			{
				var errMsg = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + errMsg + " in VC.WCHE.01");
			}
		}

		/// <summary>
		/// Writes 12 header columns; GetCalendarCSVString writes its 12 fields in the same order.
		/// </summary>
		public void WriteCSVHeaderCal()
		{
			try
			{
				csvWriter.WriteField("Subject");
				csvWriter.WriteField("Start Date");
				csvWriter.WriteField("End Date");
				csvWriter.WriteField("All day event");
				csvWriter.WriteField("Reminder on/off");
				csvWriter.WriteField("Reminder Time");
				csvWriter.WriteField("Required Attendees");
				csvWriter.WriteField("Meeting Workspace URL");
				csvWriter.WriteField("Billing Information");
				csvWriter.WriteField("Categories");
				csvWriter.WriteField("Location");
				csvWriter.WriteField("Mileage");
				csvWriter.NextRecord();
			}
			catch (Exception e)
			{
				var errMsg = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + errMsg + " in VC.WCHCal.01");
			}
		}

		/// <summary>
		/// Writes 94 header columns, so Title is column 1, Business Street is 9 and Notes 1 is 78;
		/// GetCSVString follows this order column by column through the Notes columns.
		/// </summary>
		public void WriteCSVHeaderCon()
		{
			try
			{
				csvWriter.WriteField("Title");
				csvWriter.WriteField("First Name");
				csvWriter.WriteField("Middle Name");
				csvWriter.WriteField("Last Name");
				csvWriter.WriteField("Suffix");
				csvWriter.WriteField("Company");
				csvWriter.WriteField("Department");
				csvWriter.WriteField("Job Title");
				csvWriter.WriteField("Business Street");
				csvWriter.WriteField("Business Street 2");
				csvWriter.WriteField("Business Street 3");
				csvWriter.WriteField("Business City");
				csvWriter.WriteField("Business State");
				csvWriter.WriteField("Business Postal Code");
				csvWriter.WriteField("Business Country/Region");
				csvWriter.WriteField("Home Street");
				csvWriter.WriteField("Home Street 2");
				csvWriter.WriteField("Home Street 3");
				csvWriter.WriteField("Home City");
				csvWriter.WriteField("Home State");
				csvWriter.WriteField("Home Postal Code");
				csvWriter.WriteField("Home Country/Region");
				csvWriter.WriteField("Other Street");
				csvWriter.WriteField("Other Street 2");
				csvWriter.WriteField("Other Street 3");
				csvWriter.WriteField("Other City");
				csvWriter.WriteField("Other State");
				csvWriter.WriteField("Other Postal Code");
				csvWriter.WriteField("Other Country/Region");
				csvWriter.WriteField("Assistant's Phone");
				csvWriter.WriteField("Business Fax");
				csvWriter.WriteField("Business Phone");
				csvWriter.WriteField("Business Phone 2");
				csvWriter.WriteField("Callback");
				csvWriter.WriteField("Car Phone");
				csvWriter.WriteField("Company Main Phone");
				csvWriter.WriteField("Home Fax");
				csvWriter.WriteField("Home Phone");
				csvWriter.WriteField("Home Phone 2");
				csvWriter.WriteField("ISDN");
				csvWriter.WriteField("Mobile Phone");
				csvWriter.WriteField("Other Fax");
				csvWriter.WriteField("Other Phone");
				csvWriter.WriteField("Pager");
				csvWriter.WriteField("Primary Phone");
				csvWriter.WriteField("Radio Phone");
				csvWriter.WriteField("TTY/TDD Phone");
				csvWriter.WriteField("Telex");
				csvWriter.WriteField("Account");
				csvWriter.WriteField("Anniversary");
				csvWriter.WriteField("Assistant's Name");
				csvWriter.WriteField("Billing Information");
				csvWriter.WriteField("Birthday");
				csvWriter.WriteField("Business Address PO Box");
				csvWriter.WriteField("Categories");
				csvWriter.WriteField("Children");
				csvWriter.WriteField("Directory Server");
				csvWriter.WriteField("E-mail Address");
				csvWriter.WriteField("E-mail Type");
				csvWriter.WriteField("E-mail Display Name");
				csvWriter.WriteField("E-mail 2 Address");
				csvWriter.WriteField("E-mail 2 Type");
				csvWriter.WriteField("E-mail 2 Display Name");
				csvWriter.WriteField("E-mail 3 Address");
				csvWriter.WriteField("E-mail 3 Type");
				csvWriter.WriteField("E-mail 3 Display Name");
				csvWriter.WriteField("Gender");
				csvWriter.WriteField("Government ID Number");
				csvWriter.WriteField("Hobby");
				csvWriter.WriteField("Home Address PO Box");
				csvWriter.WriteField("Initials");
				csvWriter.WriteField("Internet Free Busy");
				csvWriter.WriteField("Keywords");
				csvWriter.WriteField("Language");
				csvWriter.WriteField("Location");
				csvWriter.WriteField("Manager's Name");
				csvWriter.WriteField("Mileage");
				csvWriter.WriteField("Notes 1");
				csvWriter.WriteField("Notes 2");
				csvWriter.WriteField("Notes 3");
				csvWriter.WriteField("Office Location");
				csvWriter.WriteField("Organizational ID Number");
				csvWriter.WriteField("Other Address PO Box");
				csvWriter.WriteField("Priority");
				csvWriter.WriteField("Private");
				csvWriter.WriteField("Profession");
				csvWriter.WriteField("Referred By");
				csvWriter.WriteField("Sensitivity");
				csvWriter.WriteField("Spouse");
				csvWriter.WriteField("User 1");
				csvWriter.WriteField("User 2");
				csvWriter.WriteField("User 3");
				csvWriter.WriteField("User 4");
				csvWriter.WriteField("Web Page");
				csvWriter.NextRecord();
			}
			catch (Exception e)
			{
				var errMsg = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" " + errMsg + " in VC.WCHCon.01");
			}
		}

		

		/// <summary>
		/// Writes the contact straight into csvWriter rather than building a string. Values are
		/// read in groups inside try blocks. When a group fails, the catch writes one single-space
		/// placeholder for each column in that group. Columns that have no source value also get a
		/// single space.
		/// </summary>
		string GetCSVString(MapiContact mapiMessageItem, String fileName)
		{
			string csvString = String.Empty;
			try
			{
				try
				{
					csvWriter.WriteField(mapiMessageItem.NameInfo.DisplayNamePrefix);
					csvWriter.WriteField(mapiMessageItem.NameInfo.GivenName);
					csvWriter.WriteField(mapiMessageItem.NameInfo.MiddleName);
					csvWriter.WriteField(mapiMessageItem.NameInfo.Surname);
					csvWriter.WriteField(mapiMessageItem.NameInfo.Generation);
				}
				catch
				{
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
				}

				// Company, department and job title fill header columns 6 to 8.
				try
				{
					csvWriter.WriteField(mapiMessageItem.ProfessionalInfo.CompanyName);
					csvWriter.WriteField(mapiMessageItem.ProfessionalInfo.DepartmentName);
					csvWriter.WriteField(mapiMessageItem.ProfessionalInfo.Title);
				}
				catch
				{
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
				}

				// FEILD 9 - BUsiness Street
				try
				{
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.WorkAddress.Street);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}
				// FEILD 10 - Business Street 2
				csvWriter.WriteField(" ");

				// FEILD 11 - Business Street 3
				csvWriter.WriteField(" ");

				// FEILD 12 - Business City
				try
				{
					// City, state, postal code and country fill columns 12 to 15, after the two
					// placeholder street columns.
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.WorkAddress.City);
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.WorkAddress.StateOrProvince);
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.WorkAddress.PostalCode);
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.WorkAddress.Country);
				}
				catch
				{
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
				}
				try
				{
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.HomeAddress.Street);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 17 - Home Street 2
				csvWriter.WriteField(" ");

				// FIELD 18 - Home Street 3
				csvWriter.WriteField(" ");

				try
				{
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.HomeAddress.City);
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.HomeAddress.StateOrProvince);
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.HomeAddress.PostalCode);
					csvWriter.WriteField(mapiMessageItem.PhysicalAddresses.HomeAddress.Country);
				}
				catch
				{
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
				}

				// FIELD 23 - Other Street
				csvWriter.WriteField(" ");
				// FIELD 24 - Other Street 2
				csvWriter.WriteField(" ");
				// FIELD 25 - Other Street 3
				csvWriter.WriteField(" ");
				// FIELD 26 - Other City
				csvWriter.WriteField(" ");
				// FIELD 27 - Other State
				csvWriter.WriteField(" ");
				// FIELD 28 - Other Postal code
				csvWriter.WriteField(" ");
				// FIELD 29 - Other Country/Region
				csvWriter.WriteField(" ");

				// FIELD 30 - Assitant's Phone
				csvWriter.WriteField(" ");

				// Business fax and business phone are read together, so if either getter fails
				// both columns become placeholders.
				try
				{
					csvWriter.WriteField(mapiMessageItem.ElectronicAddresses.BusinessFax.FaxNumber);
					csvWriter.WriteField(mapiMessageItem.Telephones.BusinessTelephoneNumber);
				}
				catch
				{
					csvWriter.WriteField(" ");
					csvWriter.WriteField(" ");
				}

				// field 33 - Phone 2
				csvWriter.WriteField(" ");

				// FIELD 34 - Callback
				csvWriter.WriteField(" ");

				// FIELD 35 - Car Phone
				csvWriter.WriteField(" ");

				// FIELD 36 - Company Main Phone
				csvWriter.WriteField(" ");

				// FIELD 37 - Home Fax
				csvWriter.WriteField(" ");

				// FIELD 38 - Home Phone
				try
				{
					csvWriter.WriteField(mapiMessageItem.Telephones.HomeTelephoneNumber);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 39 - Home Phone 2
				csvWriter.WriteField(" ");

				// FIELD 40 - ISDN
				csvWriter.WriteField(" ");

				// FIELD 41 - Mobile Phone
				try
				{
					csvWriter.WriteField(mapiMessageItem.Telephones.MobileTelephoneNumber);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 42 - Other Fax
				csvWriter.WriteField(" ");

				// FIELD 43 - Other Phone
				try
				{
					csvWriter.WriteField(mapiMessageItem.Telephones.OtherTelephoneNumber);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 44 - Pager
				csvWriter.WriteField(" ");

				// FIELD 45 - Primary Phone
				csvWriter.WriteField(" ");

				// FIELD 46 - Radio Phone
				csvWriter.WriteField(" ");

				// FIELD 47 - TTY/TDD Phone
				csvWriter.WriteField(" ");

				// FIELD 48 - Telex
				csvWriter.WriteField(" ");

				// FIELD 49 - Account
				csvWriter.WriteField(" ");

				// FIELD 50 - Anniversary
				try
				{
					csvWriter.WriteField(mapiMessageItem.Events.WeddingAnniversary.ToString());
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 51 - Assistant's Name
				csvWriter.WriteField(" ");

				// FIELD 52 - BIlling Information
				csvWriter.WriteField(" ");

				// FIELD 53 - Birthday
				try
				{
					csvWriter.WriteField(mapiMessageItem.Events.Birthday.ToString());
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 54 - Business Address PO Box
				csvWriter.WriteField(" ");

				// FIELD 55 - Categories
				csvWriter.WriteField(" ");

				// FIELD 56 - Children
				csvWriter.WriteField(" ");

				// FIELD 57 - Directory Server
				csvWriter.WriteField(" ");

				// FIELD 58 - E-mail 1 Address
				try
				{
					// Column 59, E-mail Type, is then always written as "SMTP", even when this
					// address column fell back to a placeholder.
					csvWriter.WriteField(mapiMessageItem.ElectronicAddresses.Email1.EmailAddress);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 59 - E-mail 1 Type
				csvWriter.WriteField("SMTP");

				// Field 60 - E-Mail 1 DIsplaye  Name
				csvWriter.WriteField(" ");

				// FIELD 61 - E-mail 2 Address
				csvWriter.WriteField(" ");

				// FIELD 62 - E-mail 2 Type
				csvWriter.WriteField(" ");

				// FIELD 63 - E-mail 2 display name
				csvWriter.WriteField(" ");

				// FIELD 64 - E-mail 3 Address
				csvWriter.WriteField(" ");

				// FIELD 65 - E-mail 3 type
				csvWriter.WriteField(" ");

				// FIELD 66 - E-mail 3 Display Name
				csvWriter.WriteField(" ");

				// FIELD 67 - Gender
				try
				{
					csvWriter.WriteField(mapiMessageItem.PersonalInfo.Gender.ToString());
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// FIELD 68 - Government ID Number
				csvWriter.WriteField(" ");

				// FIELD 69 - Hobby
				csvWriter.WriteField(" ");

				// FIELD 70 - Home Address PO Box
				csvWriter.WriteField(" ");

				// FIELD 71 - Initials
				csvWriter.WriteField(" ");

				// FIELD 72 - Internet Free/Busy
				csvWriter.WriteField(" ");

				// FIELD 73 - Keywords
				csvWriter.WriteField(" ");

				// FIELD 74 - Language
				csvWriter.WriteField(" ");

				// FIELD 75 - Location
				csvWriter.WriteField(" ");

				// FIELD 76 - Manager's Name
				csvWriter.WriteField(" ");

				// FIELD 77 - Mileage
				csvWriter.WriteField(" ");

				// FIELD 78 - Notes
				try
				{
					// Notes are split into chunks of at most 31000 characters across the three
					// Notes columns, and `Zmk` counts how many columns have been written. For
					// 70000 characters the chunks are 31000, 31000 and 8000. For 100000 characters
					// three chunks of 31000 are written and the remaining 7000 are not written.
					String x = mapiMessageItem.PersonalInfo.Notes;

					String p = x;

					int kk = x.Length;
					int Zmk = 0;

					if (kk > 31000)
					{
						while (kk > 31000)
						{
							// The guard stops the loop once three chunks are out, so this code
							// never writes more than three Notes columns.
							if (Zmk > 2)
							{
								break;
							}
							String sub = p.Substring(0, 31000);
							csvWriter.WriteField(sub);
							Zmk++;
							p = x.Remove(0, 31000);
							kk = p.Length;
							x = p;
						}
						x = p;
						// The remainder is written only if fewer than three columns have been used
						// so far.
						if (Zmk < 3)
						{
							csvWriter.WriteField(x);
							Zmk++;
						}
					}
					else
					{
						csvWriter.WriteField(x);
						Zmk++;
					}

					// Padding brings the Notes fields up to exactly three: one chunk gets two
					// placeholders, two chunks get one.
					if (Zmk == 1)
					{
						csvWriter.WriteField(" ");
						csvWriter.WriteField(" ");
					}
					if (Zmk == 2)
					{
						csvWriter.WriteField(" ");
					}
				}
				catch
				{
					// A null Notes value throws at `x.Length` and reaches this catch, which writes
					// a single placeholder.
					csvWriter.WriteField(" ");
				}

				// Field 79 - Notes2
				// Field 80 - Notes3
			}
			catch
			{
			}
			// This sits outside the try blocks, so each call ends exactly one record even when a
			// field throws.
			csvWriter.NextRecord();

			return csvString;
		}

		/// <summary>
		/// Writes one calendar row of 12 fields in the order set by WriteCSVHeaderCal; Required
		/// Attendees and Meeting Workspace URL are always single-space placeholders.
		/// </summary>
		string GetCalendarCSVString(MapiCalendar mapiMessageItem)
		{
			string csvString = String.Empty;
			try
			{
				// Subject
				try
				{
					csvWriter.WriteField(mapiMessageItem.Subject);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// Start Date
				try
				{
					// The value goes through Convert.ToDateTime and ToString(), so the date format
					// follows the current culture.
					var startDate = System.Convert.ToDateTime(mapiMessageItem.StartDate);
					csvWriter.WriteField(startDate.ToString());
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// End Date
				try
				{
					var endDate = System.Convert.ToDateTime(mapiMessageItem.EndDate);
					csvWriter.WriteField(endDate.ToString());
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// All day event
				try
				{
					var isAllDay = mapiMessageItem.IsAllDay;
					csvWriter.WriteField(isAllDay.ToString());
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// Reminder on/off
				try
				{
					// The reminder flag is written as the words ON or OFF rather than as a
					// boolean.
					if (mapiMessageItem.ReminderSet)
					{
						csvWriter.WriteField("ON");
					}
					else
					{
						csvWriter.WriteField("OFF");
					}
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// Reminder Time
				try
				{
					var reminderTime = mapiMessageItem.ReminderFileParameter;
					csvWriter.WriteField(reminderTime);
				}
				catch 
				{
					csvWriter.WriteField(" ");
				}


				// Required Attendees
				csvWriter.WriteField(" ");

				// Meeting Workspace URL
				csvWriter.WriteField(" ");

				// Billing Information
				try
				{
					var billingInfo = mapiMessageItem.Billing;
					csvWriter.WriteField(billingInfo);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// Categories
				try
				{
					var categories = mapiMessageItem.Categories;
					// Only the first category is written; a null or empty collection throws at the
					// index, and the catch writes a placeholder.
					csvWriter.WriteField(categories[0]);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// Location
				try
				{
					var location = mapiMessageItem.Location;
					csvWriter.WriteField(location);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}

				// Mileage
				try
				{
					var mileage = mapiMessageItem.Mileage;
					csvWriter.WriteField(mileage);
				}
				catch
				{
					csvWriter.WriteField(" ");
				}
			}
			catch
			{
			}

			// The record ends whether or not any field failed, which keeps one line per calendar
			// item.
			csvWriter.NextRecord();

			return csvString;
		}

		/// <summary>
		/// Nothing here catches exceptions, so a failure goes to the caller; if it happens before
		/// the delete below, the original file is still in place.
		/// </summary>
		protected void WaterMarkPdf(String strFile)	
		{
			// This drops the last four characters, which expects a ".pdf" ending: "/out/a.pdf"
			// gives the work file "/out/a1.pdf".
			String strDest = strFile.Remove(strFile.Length - 4);
			strDest = strDest + "1.pdf";

			PdfDocument pdfDoc = new PdfDocument(new PdfReader(strFile), new PdfWriter(strDest));
			PdfCanvas canvas = new PdfCanvas(pdfDoc.GetFirstPage().NewContentStreamBefore(), new PdfResources(), pdfDoc);
			// Helvetica is one of the standard PDF fonts, so no font file is loaded from disk.
			PdfFont font = PdfFontFactory.CreateFont (FontProgramFactory.CreateFont("Helvetica"));

			int n = pdfDoc.GetNumberOfPages();
			//Write text at each page
			for (int i = 1; i <= n; i++) {
				// Each page gets its own canvas, which adds content on top of what the page
				// already shows.
				PdfCanvas p_canvas = new PdfCanvas (pdfDoc.GetPage (i));
				p_canvas.SetFillColor (ColorConstants.RED);
				Paragraph p = new Paragraph ("www.talsatix.com")
					.SetFont (font)
					.SetFontSize (30);
				// SaveState and RestoreState bracket the half-opacity graphics state, so it
				// applies only to the stamped text.
				p_canvas.SaveState ();
				PdfExtGState gs1 = new PdfExtGState ().SetFillOpacity (0.5f);
				p_canvas.SetExtGState (gs1);
				// The paragraph is placed at (297, 450) in the coordinates of the default page
				// size, centred horizontally, with its top edge at that point and no rotation.
				new Canvas (p_canvas, pdfDoc, pdfDoc.GetDefaultPageSize()).
					ShowTextAligned (p, 297, 450, 1, TextAlignment.CENTER, iText.Layout.Properties.VerticalAlignment.TOP, 0);
				p_canvas.RestoreState ();
			}

			// Close writes the output and releases both files; the delete and move below need it
			// to run first.
			pdfDoc.Close();

			File.Delete(strFile);
			// The stamped copy takes the original's name, so callers keep the same path.
			File.Move(strDest, strFile);
			File.Delete(strDest);
		}

		/// <summary>
		/// Outlet properties are connected to interface controls when the view loads; until then
		/// they are null.
		/// </summary>
		[Outlet]
		AppKit.NSButton ActLic { get; set; }


		[Outlet]
		AppKit.NSButton BackButton { get; set; }


		[Outlet]
		AppKit.NSButton CheckPST1 { get; set; }


		[Outlet]
		AppKit.NSButton CheckPst2 { get; set; }


		[Outlet]
		AppKit.NSPopUpButton CheckPST3 { get; set; }


		[Outlet]
		AppKit.NSComboBox ComboExportType { get; set; }


		[Outlet]
		AppKit.NSComboBox ComboNameCon { get; set; }


		[Outlet]
		AppKit.NSTextField DestPathField { get; set; }


		[Outlet]
		AppKit.NSPopUpButton EDate { get; set; }


		[Outlet]
		AppKit.NSPopUpButton EMonth { get; set; }


		[Outlet]
		AppKit.NSPopUpButton EYear { get; set; }


		[Outlet]
		AppKit.NSProgressIndicator FirstProgressBar { get; set; }


		[Outlet]
		AppKit.NSButton NextButton { get; set; }


		[Outlet]
		AppKit.NSPopUpButtonCell PopupCellExportType { get; set; }


		[Outlet]
		AppKit.NSPopUpButton PopupExportType { get; set; }


		[Outlet]
		AppKit.NSPopUpButton PopupNameCon { get; set; }


		[Outlet]
		AppKit.NSTextField ProdNameLabelText1 { get; set; }


		[Outlet]
		AppKit.NSTextField ProdNameLabelText2 { get; set; }


		[Outlet]
		AppKit.NSPopUpButton SDate { get; set; }


		[Outlet]
		AppKit.NSPopUpButton SMonth { get; set; }


		[Outlet]
		AppKit.NSButton StopButton { get; set; }


		[Outlet]
		AppKit.NSPopUpButton SYear { get; set; }


		[Outlet]
		AppKit.NSTabViewItem Tab1 { get; set; }


		[Outlet]
		AppKit.NSButton Tab1AddFiles { get; set; }


		[Outlet]
		AppKit.NSButton Tab1AddFolder { get; set; }


		[Outlet]
		AppKit.NSProgressIndicator Tab1BusyCursor { get; set; }


		[Outlet]
		AppKit.NSButton Tab1Remove { get; set; }


		[Outlet]
		AppKit.NSButton Tab1RemoveAll { get; set; }


		[Outlet]
		AppKit.NSTableView Tab1Table { get; set; }


		[Outlet]
		AppKit.NSTableColumn Tab1TableColumn1 { get; set; }


		[Outlet]
		AppKit.NSTabViewItem Tab2 { get; set; }


		[Outlet]
		AppKit.NSOutlineView Tab2OutlineView { get; set; }


		[Outlet]
		AppKit.NSButton Tab2StopButton { get; set; }


		[Outlet]
		AppKit.NSOutlineView Tab2Table { get; set; }


		[Outlet]
		AppKit.NSTableColumn Tab2TableColumn1 { get; set; }


		[Outlet]
		AppKit.NSProgressIndicator Tab2WaitCursor { get; set; }


		[Outlet]
		AppKit.NSTextField Tab2WaitMessage { get; set; }


		[Outlet]
		AppKit.NSTextField Tab2WaitMessage2 { get; set; }


		[Outlet]
		AppKit.NSTabViewItem Tab3 { get; set; }


		[Outlet]
		AppKit.NSTabViewItem Tab31 { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1 { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1DateRangeCheck { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1ExAttCheck { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1ExEmFolCheck { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1ExFolCheck { get; set; }


		[Outlet]
		AppKit.NSTextField Tab31Check1ExFolText { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1FromCheck { get; set; }


		[Outlet]
		AppKit.NSTextField Tab31Check1FromText { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1InAttCheck { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1SubCheck { get; set; }


		[Outlet]
		AppKit.NSTextField Tab31Check1SubText { get; set; }


		[Outlet]
		AppKit.NSButton Tab31Check1ToCheck { get; set; }


		[Outlet]
		AppKit.NSTextField Tab31Check1ToText { get; set; }


		[Outlet]
		AppKit.NSBox Tab3Box2 { get; set; }


		[Outlet]
		AppKit.NSButton Tab3Box2DestBrowseButton { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box2DestEdit { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box2DestText { get; set; }


		[Outlet]
		AppKit.NSButton Tab3Box2THelp { get; set; }


		[Outlet]
		AppKit.NSBox Tab3Box3 { get; set; }


		[Outlet]
		AppKit.NSPopUpButton Tab3Box3C2 { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box3Text { get; set; }


		[Outlet]
		AppKit.NSBox Tab3Box4 { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box4EditEmail { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box4EditHost { get; set; }


		/// <summary>
		/// NSSecureTextField hides the characters typed into it.
		/// </summary>
		[Outlet]
		AppKit.NSSecureTextField Tab3Box4EditPassword { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box4EditPort { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box4TeaxPass { get; set; }


		[Outlet]
		AppKit.NSTextField Tab3Box4Text { get; set; }
	}
}
