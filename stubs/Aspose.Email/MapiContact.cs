// Stand-in for the MAPI contact (Aspose.Email.Mapi.MapiContact): filled from a vCard (2.1 or 3.0/4.0)
// by a small parser of its own; Save writes the contact as a vCard 3.0 file. A member that the vCard
// has no value for is empty ("" or DateTime.MinValue).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Email.Mapi
{
	public enum MapiContactGender
	{
		Unspecified,
		Female,
		Male
	}

	public class MapiContactNamePropertySet
	{
		public string DisplayName { get; set; } = "";
		public string DisplayNamePrefix { get; set; } = "";
		public string GivenName { get; set; } = "";
		public string MiddleName { get; set; } = "";
		public string Surname { get; set; } = "";
		public string Generation { get; set; } = "";
	}

	public class MapiContactElectronicAddress
	{
		public string EmailAddress { get; set; } = "";
		public string FaxNumber { get; set; } = "";
	}

	public class MapiContactElectronicAddressPropertySet
	{
		public MapiContactElectronicAddress Email1 { get; } = new MapiContactElectronicAddress();
		/// <summary>
		/// Email2 and Email3 are internal in this stub, so callers can read only Email1, whereas
		/// Aspose.Email makes all three addresses public; the vCard parser still fills them from
		/// the second and third EMAIL lines.
		/// </summary>
		internal MapiContactElectronicAddress Email2 { get; } = new MapiContactElectronicAddress();
		internal MapiContactElectronicAddress Email3 { get; } = new MapiContactElectronicAddress();
		public MapiContactElectronicAddress BusinessFax { get; } = new MapiContactElectronicAddress();
		public MapiContactElectronicAddress HomeFax { get; } = new MapiContactElectronicAddress();
		internal string WebPage { get; set; } = "";
	}

	public class MapiContactPhysicalAddress
	{
		public string Street { get; set; } = "";
		public string City { get; set; } = "";
		public string StateOrProvince { get; set; } = "";
		public string PostalCode { get; set; } = "";
		public string Country { get; set; } = "";
	}

	public class MapiContactPhysicalAddressPropertySet
	{
		public MapiContactPhysicalAddress HomeAddress { get; } = new MapiContactPhysicalAddress();
		public MapiContactPhysicalAddress WorkAddress { get; } = new MapiContactPhysicalAddress();
		/// <summary>
		/// OtherAddress is internal here, unlike Aspose.Email, where it is public like HomeAddress
		/// and WorkAddress; an ADR line typed neither WORK nor HOME still lands in it.
		/// </summary>
		internal MapiContactPhysicalAddress OtherAddress { get; } = new MapiContactPhysicalAddress();
	}

	public class MapiContactTelephonePropertySet
	{
		public string BusinessTelephoneNumber { get; set; } = "";
		public string HomeTelephoneNumber { get; set; } = "";
		public string MobileTelephoneNumber { get; set; } = "";
		public string OtherTelephoneNumber { get; set; } = "";
	}

	public class MapiContactProfessionalPropertySet
	{
		public string CompanyName { get; set; } = "";
		public string DepartmentName { get; set; } = "";
		public string Title { get; set; } = "";
	}

	public class MapiContactPersonalInfoPropertySet
	{
		public MapiContactGender Gender { get; set; }
		public string Notes { get; set; } = "";
	}

	public class MapiContactEventPropertySet
	{
		public DateTime Birthday { get; set; } = DateTime.MinValue;
		public DateTime WeddingAnniversary { get; set; } = DateTime.MinValue;
	}

	public class MapiContact : IMapiMessageItem
	{
		public MapiContactNamePropertySet NameInfo { get; } = new MapiContactNamePropertySet();
		public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; } = new MapiContactElectronicAddressPropertySet();
		public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; } = new MapiContactPhysicalAddressPropertySet();
		public MapiContactTelephonePropertySet Telephones { get; } = new MapiContactTelephonePropertySet();
		public MapiContactProfessionalPropertySet ProfessionalInfo { get; } = new MapiContactProfessionalPropertySet();
		public MapiContactPersonalInfoPropertySet PersonalInfo { get; } = new MapiContactPersonalInfoPropertySet();
		public MapiContactEventPropertySet Events { get; } = new MapiContactEventPropertySet();
		public string Body => PersonalInfo.Notes;
		public string BodyHtml => "";
		public BodyContentType BodyType => BodyContentType.PlainText;

		/// <summary>
		/// In this stub a contact can only be built from vCard text, through
		/// MapiMessage.ToMapiMessageItem; Aspose.Email's MapiContact also has public constructors
		/// and a FromVCard loader.
		/// </summary>
		internal MapiContact(string vcard)
		{
			MapiContactElectronicAddressPropertySet e = ElectronicAddresses;
			MapiContactTelephonePropertySet t = Telephones;
			int emails = 0, end = vcard.IndexOf("END:VCARD", StringComparison.OrdinalIgnoreCase);
			vcard = end < 0 ? vcard : vcard.Substring(0, end);
			foreach (ContentLine l in ContentLines.Parse(vcard))
			{
				List<string> v = ContentLines.Split(l.Value, ';');
				string text = ContentLines.Unescape(l.Value).Trim();
				string p = l.Params;
				switch (l.Name)
				{
					case "FN":
						NameInfo.DisplayName = text;
						break;
					case "N":
						NameInfo.Surname = ContentLines.Part(v, 0);
						NameInfo.GivenName = ContentLines.Part(v, 1);
						NameInfo.MiddleName = ContentLines.Part(v, 2);
						NameInfo.DisplayNamePrefix = ContentLines.Part(v, 3);
						NameInfo.Generation = ContentLines.Part(v, 4);
						break;
					case "EMAIL":
						if (emails < 3)
						{
							(emails == 0 ? e.Email1 : emails == 1 ? e.Email2 : e.Email3).EmailAddress = text;
						}
						emails++;
						break;
					case "TEL":
						if (p.Contains("FAX"))
						{
							(p.Contains("HOME") ? e.HomeFax : e.BusinessFax).FaxNumber = text;
						}
						else if (p.Contains("CELL") && t.MobileTelephoneNumber.Length == 0)
						{
							t.MobileTelephoneNumber = text;
						}
						else if (p.Contains("HOME") && t.HomeTelephoneNumber.Length == 0)
						{
							t.HomeTelephoneNumber = text;
						}
						else if (p.Contains("WORK") && t.BusinessTelephoneNumber.Length == 0)
						{
							t.BusinessTelephoneNumber = text;
						}
						else
						{
							t.OtherTelephoneNumber = text;
						}
						break;
					case "ADR":
						MapiContactPhysicalAddress adr = p.Contains("WORK") ? PhysicalAddresses.WorkAddress : p.Contains("HOME") ? PhysicalAddresses.HomeAddress : PhysicalAddresses.OtherAddress;
						adr.Street = string.Join("\n", new[] { ContentLines.Part(v, 1), ContentLines.Part(v, 2) }.Where(s => s.Length > 0));
						adr.City = ContentLines.Part(v, 3);
						adr.StateOrProvince = ContentLines.Part(v, 4);
						adr.PostalCode = ContentLines.Part(v, 5);
						adr.Country = ContentLines.Part(v, 6);
						break;
					case "ORG":
						ProfessionalInfo.CompanyName = ContentLines.Part(v, 0);
						ProfessionalInfo.DepartmentName = ContentLines.Part(v, 1);
						break;
					case "TITLE":
						ProfessionalInfo.Title = text;
						break;
					case "NOTE":
						PersonalInfo.Notes = text;
						break;
					case "URL":
						e.WebPage = text;
						break;
					case "BDAY":
						Events.Birthday = ContentLines.ParseDate(text);
						break;
					case "ANNIVERSARY":
					case "X-ANNIVERSARY":
					case "X-MS-ANNIVERSARY":
						Events.WeddingAnniversary = ContentLines.ParseDate(text);
						break;
					case "GENDER":
					case "X-GENDER":
						string g = text.ToUpperInvariant();
						PersonalInfo.Gender = g.StartsWith("F") ? MapiContactGender.Female : g.StartsWith("M") ? MapiContactGender.Male : MapiContactGender.Unspecified;
						break;
				}
			}
			if (NameInfo.DisplayName.Length == 0)
			{
				NameInfo.DisplayName = string.Join(" ", new[] { NameInfo.DisplayNamePrefix, NameInfo.GivenName, NameInfo.MiddleName, NameInfo.Surname, NameInfo.Generation }.Where(s => s.Length > 0));
			}
		}

		/// <summary>
		/// The format argument is ignored here and the file is always written as vCard 3.0, whereas
		/// Aspose.Email also saves an Outlook message file for ContactSaveFormat.Msg.
		/// </summary>
		public void Save(string path, ContactSaveFormat format)
		{
			StringBuilder sb = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
			void Line(string name, params string[] values)
			{
				if (values.Any(s => s.Length > 0))
				{
					sb.Append(name).Append(':').Append(string.Join(";", values.Select(ContentLines.Escape))).Append("\r\n");
				}
			}
			MapiContactNamePropertySet n = NameInfo;
			sb.Append("N:" + string.Join(";", new[] { n.Surname, n.GivenName, n.MiddleName, n.DisplayNamePrefix, n.Generation }.Select(ContentLines.Escape)) + "\r\n");
			sb.Append("FN:" + ContentLines.Escape(n.DisplayName) + "\r\n");
			Line("ORG", ProfessionalInfo.CompanyName, ProfessionalInfo.DepartmentName);
			Line("TITLE", ProfessionalInfo.Title);
			foreach (MapiContactElectronicAddress a in new[] { ElectronicAddresses.Email1, ElectronicAddresses.Email2, ElectronicAddresses.Email3 })
			{
				Line("EMAIL;TYPE=INTERNET", a.EmailAddress);
			}
			Line("TEL;TYPE=WORK,VOICE", Telephones.BusinessTelephoneNumber);
			Line("TEL;TYPE=HOME,VOICE", Telephones.HomeTelephoneNumber);
			Line("TEL;TYPE=CELL", Telephones.MobileTelephoneNumber);
			Line("TEL;TYPE=VOICE", Telephones.OtherTelephoneNumber);
			Line("TEL;TYPE=WORK,FAX", ElectronicAddresses.BusinessFax.FaxNumber);
			Line("TEL;TYPE=HOME,FAX", ElectronicAddresses.HomeFax.FaxNumber);
			foreach ((string type, MapiContactPhysicalAddress a) in new[] { (";TYPE=WORK", PhysicalAddresses.WorkAddress), (";TYPE=HOME", PhysicalAddresses.HomeAddress), ("", PhysicalAddresses.OtherAddress) })
			{
				Line("ADR" + type, "", "", a.Street, a.City, a.StateOrProvince, a.PostalCode, a.Country);
			}
			Line("URL", ElectronicAddresses.WebPage);
			Line("BDAY", Events.Birthday == DateTime.MinValue ? "" : Events.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			Line("X-ANNIVERSARY", Events.WeddingAnniversary == DateTime.MinValue ? "" : Events.WeddingAnniversary.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			Line("X-GENDER", PersonalInfo.Gender == MapiContactGender.Unspecified ? "" : PersonalInfo.Gender.ToString());
			Line("NOTE", PersonalInfo.Notes);
			sb.Append("END:VCARD\r\n");
			File.WriteAllText(path, sb.ToString());
		}
	}
}
