/*
 * Builds one contact record by filling an XML template with values from a MAPI contact, then
 * writes that record to a contacts file. Each call reads the template file again and handles the
 * notes and a fixed set of name, business, phone, fax and email fields one at a time. For each
 * field that has a non-empty value, it cuts the template's element for that field out and inserts
 * a new element holding the escaped value at the same spot. Each field has its own try/catch, so a
 * failing field is logged with a CCXF code, keeps the template's element unchanged, and does not
 * stop the fields after it. The finished text creates the output file or is appended to it, so
 * repeated calls pile up records in one file.
 */
using System;
using System.IO;
using System.Text;
using AppKit;
using Aspose.Email.Mapi;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Returns nothing, and the outer catch logs any exception that reaches it. Failures are
        /// visible only through Log.WriteErrorLog, so a caller cannot tell from the call itself
        /// whether a record was written.
        /// </summary>
        void CreateContactsXMLFile(MapiContact mapiMessage, string strMainContactsPath)
        {
            // This outer try catches failures that no field block handles, mainly reading or
            // decoding the template. In that case nothing is written for this contact.
            try
            {
                // The relative path resolves against the process's current working directory. The
                // template is read again on every call, so each contact starts from the unmodified
                // template and no edits from a previous contact carry over.
                byte[] buffer = File.ReadAllBytes("messsagec.dat");

                // The bytes are decoded as UTF-8. A byte-order mark at the start of the file, if
                // present, stays in the string as U+FEFF and is written out with the record.
                string sContents = System.Text.Encoding.UTF8.GetString(buffer);
                // sBegin and sEnd are shared only by the two notes blocks. Every later field
                // declares its own tag locals.
                string sBegin = string.Empty;
                string sEnd = string.Empty;

                //next do the Notes field
                try
                {
                    // The HTML notes are written only when the body type is HTML. The plain-text
                    // block below runs whatever the body type is.
                    if (mapiMessage.BodyType == BodyContentType.Html)
                    {
                        string Notes = mapiMessage.BodyHtml;
                        // If BodyHtml is null, .Length throws and the outer notes catch logs
                        // CCXF002. Because the plain-text block sits inside that same outer try,
                        // it is then skipped as well.
                        if (Notes.Length > 0)
                        {
                            // The '&' character is escaped before '<' and '>'. Doing it after
                            // those would turn the '&' of "&lt;" into "&amp;lt;".
                            Notes = Notes.Replace("&", "&amp;");
                            // The opening tag is searched without its closing '>', so it matches
                            // the template's tag whatever attributes it carries, and those
                            // attributes are replaced along with the element. Any longer name
                            // starting with this text, such as "<OPFContactCopyNotesPlain", also
                            // matches, so the first such element in the template is the one found.
                            sBegin = "<OPFContactCopyNotes";
                            sEnd = "</OPFContactCopyNotes>";
                            // When the tag is absent, IndexOf returns -1. Passing -1 as the start
                            // index to the next IndexOf throws ArgumentOutOfRangeException, so the
                            // block ends through its catch and the template stays as it was.
                            int indexStart = sContents.IndexOf(sBegin, 0);
                            // The search for the closing tag starts at the opening tag, so a
                            // closing tag that appears earlier in the template can never be
                            // picked.
                            int indexEnd = sContents.IndexOf(sEnd, indexStart);
                            // indexEnd moves past the closing tag so that the removal covers the
                            // whole element. For example, with the opening tag at 10 and
                            // "</OPFContactCopyNotes>" (22 characters) at 50, indexEnd becomes 72
                            // and Remove(10, 62) deletes everything from the opening '<' to the
                            // final '>'.
                            indexEnd = indexEnd + sEnd.Length;
                            // The element is removed and then reinserted at the same index, so the
                            // new element keeps its position among the template's other elements.
                            sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                            string sVcard = string.Empty;
                            // This runs after the '&' step. For example, "A & B <x>" first becomes
                            // "A &amp; B <x>" and then "A &amp; B &lt;x&gt;", which is valid
                            // element text.
                            Notes = Notes.Replace("<", "&lt;");
                            Notes = Notes.Replace(">", "&gt;");
                            // sBegin has no '>', so this attribute string closes the opening tag.
                            // xml:space="preserve" asks XML readers to keep the notes' spaces and
                            // line breaks as they are.
                            sVcard = sBegin + " xml:space=\"preserve\">" + Notes + sEnd;
                            sContents = sContents.Insert(indexStart, sVcard);
                        }
                    }


                    // This inner try logs its own code, CCXF001, so a failure in the plain notes
                    // does not reach the outer notes catch.
                    try
                    {
                        // Body is the plain-text form. It goes into its own NotesPlain element
                        // regardless of whether the HTML element was filled.
                        string strcNotes = mapiMessage.Body;
                        if (strcNotes.Length > 0)
                        {
                            // The same '&'-first order as in the HTML notes applies here, for the
                            // same reason.
                            strcNotes = strcNotes.Replace("&", "&amp;");
                            //OPFContactCopyNotesPlain
                            sBegin = "<OPFContactCopyNotesPlain";
                            sEnd = "</OPFContactCopyNotesPlain>";
                            // This locates the element just as the HTML block does. A missing tag
                            // ends this block through the catch below.
                            int indexStart = sContents.IndexOf(sBegin, 0);
                            int indexEnd = sContents.IndexOf(sEnd, indexStart);
                            indexEnd = indexEnd + sEnd.Length;
                            sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                            string sVcard = string.Empty;
                            strcNotes = strcNotes.Replace("<", "&lt;");
                            strcNotes = strcNotes.Replace(">", "&gt;");
                            sVcard = sBegin + " xml:space=\"preserve\">" + strcNotes + sEnd;
                            sContents = sContents.Insert(indexStart, sVcard);
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Formatting the exception with {0} uses its ToString, which includes the
                        // type, message and stack trace. The code at the end of the log line
                        // identifies which block failed.
                        string message1 = string.Format("{0} exception caught", ex1);
                        Log.WriteErrorLog(" " + message1 + " CCXF001");
                    }
                }
                catch (Exception ex2)
                {
                    // Only exceptions from the HTML notes part arrive here, because the plain-text
                    // part catches its own.
                    string message2 = string.Format("{0} exception caught", ex2);
                    Log.WriteErrorLog(" " + message2 + " CCXF002");
                }


                // Every field block from here on follows the same steps: read the value, skip it
                // when empty, escape it, locate the element, remove it and insert the replacement.
                // Each block works on the sContents left by the block before it.
                try
                {
                    string itemFld = string.Empty;
                    // The value comes through a chain of properties. A null anywhere in the chain,
                    // or a null City, throws NullReferenceException, which the catch below logs as
                    // CCXF003.
                    itemFld = mapiMessage.PhysicalAddresses.WorkAddress.City;
                    if (itemFld.Length > 0)
                    {
                        // EscapeXmlText is used for element text here. The notes blocks do their
                        // escaping inline instead.
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessCity";
                        string itemTagEnd = "</OPFContactCopyBusinessCity>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        // Worked example: with the opening tag at 40 and
                        // "</OPFContactCopyBusinessCity>" (29 characters) found at 80, indexEnd
                        // becomes 109 and Remove(40, 69) deletes the whole element.
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        // The replacement element contains only the escaped value. Whatever text
                        // the template had between the tags is gone.
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex3)
                {
                    string message3 = string.Format("{0} exception caught", ex3);
                    Log.WriteErrorLog(" " + message3 + " CCXF003");
                }

                try
                {
                    string itemFld = string.Empty;
                    // The company name fills the BusinessCompany element. An empty name leaves the
                    // template's element untouched.
                    itemFld = mapiMessage.ProfessionalInfo.CompanyName;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessCompany";
                        string itemTagEnd = "</OPFContactCopyBusinessCompany>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex4)
                {
                    string message4 = string.Format("{0} exception caught", ex4);
                    Log.WriteErrorLog(" " + message4 + "CCXF004");
                }


                try
                {
                    string itemFld = string.Empty;
                    // The country of the work address goes into BusinessCountry, in the same way
                    // as the city above.
                    itemFld = mapiMessage.PhysicalAddresses.WorkAddress.Country;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessCountry";
                        string itemTagEnd = "</OPFContactCopyBusinessCountry>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex5)
                {
                    string message5 = string.Format("{0} exception caught", ex5);
                    Log.WriteErrorLog(" " + message5 + " CCXF005");
                }

                try
                {
                    string itemFld = string.Empty;
                    // Only the business fax number is read from BusinessFax. The home fax is
                    // handled separately below.
                    itemFld = mapiMessage.ElectronicAddresses.BusinessFax.FaxNumber;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessFax";
                        string itemTagEnd = "</OPFContactCopyBusinessFax>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex6)
                {
                    string message6 = string.Format("{0} exception caught", ex6);
                    Log.WriteErrorLog(" " + message6 + " CCXF006");
                }

                try
                {
                    string itemFld = string.Empty;
                    // The department name is written into the BusinessOffice element. The mapping
                    // comes from the tag chosen here, not from matching names.
                    itemFld = mapiMessage.ProfessionalInfo.DepartmentName;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessOffice";
                        string itemTagEnd = "</OPFContactCopyBusinessOffice>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }

                }
                catch (Exception ex7)
                {
                    string message7 = string.Format("{0} exception caught", ex7);
                    Log.WriteErrorLog(" " + message7 + " CCXF007");
                }

                try
                {
                    string itemFld = string.Empty;
                    // The business telephone number is escaped as text, so characters such as '&'
                    // in an extension note become entities.
                    itemFld = mapiMessage.Telephones.BusinessTelephoneNumber;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessPhone";
                        string itemTagEnd = "</OPFContactCopyBusinessPhone>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex8)
                {
                    string message8 = string.Format("{0} exception caught", ex8);
                    Log.WriteErrorLog(" " + message8 + " CCXF008");
                }

                try
                {
                    string itemFld = string.Empty;
                    // StateOrProvince fills the BusinessState element.
                    itemFld = mapiMessage.PhysicalAddresses.WorkAddress.StateOrProvince;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessState";
                        string itemTagEnd = "</OPFContactCopyBusinessState>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);

                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);

                        string itemValue = string.Empty;

                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex9)
                {
                    string message9 = string.Format("{0} exception caught", ex9);
                    Log.WriteErrorLog(" " + message9 + " CCXF009");
                }

                try
                {
                    string itemFld = string.Empty;
                    // The street is written with xml:space="preserve", so a street spread over
                    // several lines keeps its line breaks for readers that honor the attribute.
                    itemFld = mapiMessage.PhysicalAddresses.WorkAddress.Street;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessStreetAddress";
                        string itemTagEnd = "</OPFContactCopyBusinessStreetAddress>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex10)
                {
                    string message10 = string.Format("{0} exception caught", ex10);
                    Log.WriteErrorLog(" " + message10 + " CCXF010");
                }

                //Title
                try
                {
                    string itemFld = string.Empty;
                    // ProfessionalInfo.Title is placed into the BusinessTitle element.
                    itemFld = mapiMessage.ProfessionalInfo.Title;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyBusinessTitle";
                        string itemTagEnd = "</OPFContactCopyBusinessTitle>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex11)
                {
                    string message11 = string.Format("{0} exception caught", ex11);
                    Log.WriteErrorLog(" " + message11 + " CCXF011");
                }

                try
                {
                    string itemFld = string.Empty;
                    // Only Email1 is read. No other email address of the contact is written by
                    // this method.
                    itemFld = mapiMessage.ElectronicAddresses.Email1.EmailAddress;
                    if (itemFld.Length > 0)
                    {
                        // The address is placed inside a double-quoted attribute, so '"' is escaped
                        // too. The entry is always marked as the default address with type 0.
                        itemFld = EscapeXmlAttribute(itemFld);
                        string itemTagBegin = "<OPFContactCopyDefaultEmailAddress";
                        string itemTagEnd = "</OPFContactCopyDefaultEmailAddress>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = "<OPFContactCopyDefaultEmailAddress xml:space=\"preserve\">";
                        string itemValue2 = itemFld;
                        itemValue += "<contactEmailAddress xml:space=\"preserve\" ";
                        itemValue += "OPFContactEmailAddressAddress=" + "\"" + itemValue2 + "\"" + " ";
                        itemValue += "OPFContactEmailAddressIsDefault=\"1\" OPFContactEmailAddressType=\"0\">";
                        itemValue += "</contactEmailAddress>";
                        itemValue += "</OPFContactCopyDefaultEmailAddress>";
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex12)
                {
                    string message12 = string.Format("{0} exception caught", ex12);
                    Log.WriteErrorLog(" " + message12 + "CCXF012");
                }

                try
                {
                    string itemFld = string.Empty;
                    // GivenName fills the FirstName element.
                    itemFld = mapiMessage.NameInfo.GivenName;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyFirstName";
                        string itemTagEnd = "</OPFContactCopyFirstName>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex13)
                {
                    string message13 = string.Format("{0} exception caught", ex13);
                    // The code written here differs from the catch variable's number. Search logs
                    // by the code string, not by the variable name.
                    Log.WriteErrorLog(" " + message13 + " CCXF014");
                }
                try
                {
                    string itemFld = string.Empty;
                    // The home fax number goes into HomeFax, independent of the business fax
                    // above.
                    itemFld = mapiMessage.ElectronicAddresses.HomeFax.FaxNumber;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyHomeFax";
                        string itemTagEnd = "</OPFContactCopyHomeFax>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex14)
                {
                    string message14 = string.Format("{0} exception caught", ex14);
                    Log.WriteErrorLog(" " + message14 + " CCXF015");
                }

                try
                {
                    string itemFld = string.Empty;
                    // The home telephone number fills HomePhone.
                    itemFld = mapiMessage.Telephones.HomeTelephoneNumber;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyHomePhone";
                        string itemTagEnd = "</OPFContactCopyHomePhone>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex15)
                {
                    string message15 = string.Format("{0} exception caught", ex15);
                    Log.WriteErrorLog(" " + message15 + " CCXF016");
                }

                try
                {
                    string itemFld = string.Empty;
                    // Surname fills LastName. This is the last field edit before the record is
                    // written.
                    itemFld = mapiMessage.NameInfo.Surname;
                    if (itemFld.Length > 0)
                    {
                        itemFld = EscapeXmlText(itemFld);
                        string itemTagBegin = "<OPFContactCopyLastName";
                        string itemTagEnd = "</OPFContactCopyLastName>";
                        int indexStart = sContents.IndexOf(itemTagBegin, 0);
                        int indexEnd = sContents.IndexOf(itemTagEnd, indexStart);
                        indexEnd = indexEnd + itemTagEnd.Length;
                        sContents = sContents.Remove(indexStart, indexEnd - indexStart);
                        string itemValue = string.Empty;
                        itemValue = itemTagBegin + " xml:space=\"preserve\">" + itemFld + itemTagEnd;
                        sContents = sContents.Insert(indexStart, itemValue);
                    }
                }
                catch (Exception ex16)
                {
                    string message16 = string.Format("{0} exception caught", ex16);
                    Log.WriteErrorLog(" " + message16 + " CCXF017");
                }

                //Very key code time to write our file
                try
                {
                    // Whether the file already exists decides between creating it and appending to
                    // it. Each call adds exactly one record.
                    if (!File.Exists(strMainContactsPath))
                    {
                        // Encoding.UTF8.GetBytes emits no byte-order mark, so the new file starts
                        // directly with the record's text.
                        File.WriteAllBytes(strMainContactsPath, System.Text.Encoding.UTF8.GetBytes(sContents));
                    }
                    else
                    {
                        // File.AppendAllText with no encoding argument writes UTF-8 without a
                        // byte-order mark, so appended records match the first one. Records are
                        // joined with nothing between them beyond what the template text contains.
                        File.AppendAllText(strMainContactsPath, sContents);
                    }
                }
                catch (Exception ex17)
                {
                    // If the write fails, this contact's record is lost and CCXF018 is logged.
                    // Records written by earlier calls stay in the file.
                    string message17 = string.Format("{0} exception caught", ex17);
                    Log.WriteErrorLog(" " + message17 + " CCXF018");
                }
            }
            catch (Exception ex)
            {
                // CCXF019 is logged only for failures outside the per-field blocks, such as a
                // missing or unreadable template file.
                string message = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + message + " CCXF019");
            }
        }
    }
}
