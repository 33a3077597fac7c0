/*
 * Fills an XML template with one message's data and packs a folder tree into one archive file.
 * CreateXMLFile copies the template to the target path and loads it as text. A fixed sequence of
 * sections then each find an element by its tags, cut it out and splice in a rebuilt one from the
 * MailMessage and MapiMessage; attachments are saved to disk and referenced by relative paths.
 * GetAttachmentPath, EscapeXmlText and EscapeXmlAttribute support that splicing. CreateOLMFile
 * walks a folder twice in the same order, first writing one record per entry and remembering where
 * each starts, then a directory pointing back at those records and a tail describing the
 * directory. Section failures are logged with a code and skipped, and of the two builders only
 * CreateOLMFile rethrows its outermost failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AppKit;
using Foundation;
using Aspose.Email;
using Aspose.Email.Mapi;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Writes the filled template for one message to strXMLPath. mailMessage supplies
        /// attachments, CC, From, To and the sent time; mapiMessage supplies the attachments
        /// referenced by the HTML body, the body, the subject and the delivery time. strFolderPath
        /// is the folder that receives the attachment subfolder. The sections run in a fixed order,
        /// and each one edits str_convert as the previous section left it. Positions are therefore
        /// looked up again in every section rather than reused. Nothing is returned: failures are
        /// logged and the method carries on, or stops at the outer catch.
        /// </summary>
        private void CreateXMLFile(Aspose.Email.MailMessage mailMessage, Aspose.Email.Mapi.MapiMessage mapiMessage, string strXMLPath, string strFolderPath)
        {
            try
            {
                // The copy overwrites any file already at strXMLPath, so that path holds the
                // unfilled template until the final write at the end of the method. The source
                // name is relative, so it is resolved against the process's current directory; if
                // the copy or read fails, the outer catch logs CXF015 and no XML is produced.
                File.Copy("messsage.dat", strXMLPath, true);
                byte[] byte_format = File.ReadAllBytes(strXMLPath);
                // str_convert is the single working string that every section edits. It is encoded
                // and written back only once, after all the sections have run.
                string str_convert = Encoding.UTF8.GetString(byte_format);

                #region Add Attachment
                try
                {
                    // attachmentXML collects the whole attachment list element. It stays empty
                    // when neither message has attachments, and then nothing is inserted.
                    string attachmentXML = string.Empty;

                    // Attachment files go into a fixed subfolder of strFolderPath, joined with
                    // "/". For example, "/stage/m1" becomes
                    // "/stage/m1/com.microsoft.__Attachments".
                    string strFolder = strFolderPath + "/" + "com.microsoft.__Attachments";

                    // The folder and the opening list tag are created only when at least one of
                    // the two collections is non-empty. The identical test further down decides
                    // whether the closing tag is added and the list inserted, so the two tests
                    // must stay in step.
                    if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
                    {
                        if (Directory.Exists(strFolder) == false)
                        {
                            Directory.CreateDirectory(strFolder);
                        }

                        try
                        {
                            attachmentXML = "<OPFMessageCopyAttachmentList" + " xml:space=\"preserve\">";
                        }
                        catch (Exception ex)
                        {
                            string errorString = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + errorString + " CXF001");
                        }
                    }

                    // The MAPI attachments are handled first. Only those whose display name occurs
                    // in the HTML body are written, while every attachment in mailMessage is
                    // written in the loop further down. A file present in both collections can
                    // therefore be saved twice, with GetAttachmentPath giving the second copy a
                    // numbered name.
                    MapiAttachmentCollection attachments = mapiMessage.Attachments;

                    for (int j = 0; j < attachments.Count; j++)
                    {
                        MapiAttachment attachment = (MapiAttachment)attachments[j];

                        // This is a plain substring test, so the name "a.png" also matches inside
                        // "data.png". When BodyHtml is null, no MAPI attachment passes the test.
                        if (mapiMessage.BodyHtml != null && mapiMessage.BodyHtml.Contains(attachment.DisplayName) == true)
                        {
                            try
                            {
                                string value = string.Empty;

                                try
                                {
                                    // The content ID is read from whichever of the two property
                                    // tags exists, preferring PR_ATTACH_CONTENT_ID. When neither
                                    // tag exists, value stays empty and the ID attribute is left
                                    // out below.
                                    if (attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) == true || attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W) == true)
                                    {
                                        value = attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) == true ? attachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString() : attachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string errorString = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + errorString + " CXF002");
                                }

                                // The name falls back from LongFileName to DisplayName to
                                // FileName. If all three are null, the name stays empty,
                                // GetAttachmentPath throws, and the catch logs CXF003 and skips
                                // this attachment.
                                string attachmentName = string.Empty;

                                if (attachment.LongFileName != null)
                                {
                                    attachmentName = attachment.LongFileName;
                                }
                                else if (attachment.DisplayName != null)
                                {
                                    attachmentName = attachment.DisplayName;
                                }
                                else if (attachment.FileName != null)
                                {
                                    attachmentName = attachment.FileName;
                                }

                                // GetAttachmentPath returns a free file name inside strFolder. The
                                // list entry is built only if the file really exists after Save,
                                // so a save that writes nothing adds no entry.
                                string attachmentPath = GetAttachmentPath(strFolder, attachmentName);
                                attachment.Save(attachmentPath);
                                if (File.Exists(attachmentPath) == true)
                                {
                                    FileInfo attachInfo = new FileInfo(attachmentPath);
                                    long attachmentFileSize = attachInfo.Length;
                                    string attachmentStr = "<messageAttachment xml:space=\"preserve\"" + " ";
                                    string extention = string.Empty;

                                    // The library's Extension value is used as given. Otherwise
                                    // the text after the last dot of the name is taken:
                                    // "notes.v2.txt" gives "txt", and "README" gives an empty
                                    // extension.
                                    if (attachment.Extension != null)
                                    {
                                        extention = attachment.Extension;
                                    }
                                    else
                                    {
                                        int pos = attachmentName.LastIndexOf(".");
                                        if (pos != -1)
                                        {
                                            extention = attachmentName.Substring(pos + 1);
                                        }
                                    }

                                    attachmentStr += "OPFAttachmentContentExtension=" + "\"" + EscapeXmlAttribute(extention) + "\"" + " ";
                                    var attachSize = "E4";
                                    // The "E4" format writes the byte count in exponent notation
                                    // with four decimals. For example, 12345 bytes becomes
                                    // "1.2345E+004" and 500 bytes becomes "5.0000E+002".
                                    var attachFileSize = attachmentFileSize.ToString(attachSize);
                                    attachmentStr += "OPFAttachmentContentFileSize=" + "\"" + attachFileSize + "\"" + " ";

                                    // The content ID attribute appears only when one of the two
                                    // property tags supplied a non-empty value.
                                    if (value.Length > 0)
                                    {
                                        attachmentStr += "OPFAttachmentContentID=" + "\"" + value + "\"" + " ";
                                    }

                                    // MimeTag is the MAPI content type. The name attribute that
                                    // follows is escaped because file names may contain quotes or
                                    // ampersands.
                                    attachmentStr += "OPFAttachmentContentType=" + "\"" + attachment.MimeTag + "\"" + " ";
                                    attachmentStr += "OPFAttachmentName=" + "\"" + EscapeXmlAttribute(attachmentName) + "\"" + " ";

                                    string actual_Path = string.Empty;
                                    // The URL is made relative by cutting the strDestFilePath
                                    // field and the one separator after it from the front. This
                                    // needs attachmentPath to start with that field's value. For
                                    // example, with "/out" and
                                    // "/out/m1/com.microsoft.__Attachments/a.png", the result is
                                    // "m1/com.microsoft.__Attachments/a.png". Backslashes are then
                                    // turned into forward slashes.
                                    actual_Path = attachmentPath.Remove(0, strDestFilePath.Length + 1);
                                    actual_Path = actual_Path.Replace("\\", "/");

                                    attachmentStr += "OPFAttachmentURL=" + "\"" + EscapeXmlAttribute(actual_Path) + "\"" + "></messageAttachment>";
                                    // The finished messageAttachment element is appended to the
                                    // list element being built.
                                    attachmentXML += attachmentStr;
                                }
                            }
                            catch (Exception ex)
                            {
                                string errorString = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + errorString + " CXF003");
                            }
                        }
                    }

                    var attachmentCollection = mailMessage.Attachments;

                    // Every mailMessage attachment is written, whether or not the body refers to
                    // it. A failure in one attachment is logged as CXF004 and the loop goes on to
                    // the next.
                    foreach (Attachment attachment in attachmentCollection)
                    {
                        try
                        {
                            // The name comes straight from attachment.Name. A null, empty or
                            // escaping name makes GetAttachmentPath throw, and the attachment is
                            // skipped.
                            string attachmentPath = GetAttachmentPath(strFolder, attachment.Name);
                            attachment.Save(attachmentPath);
                            if (File.Exists(attachmentPath) == true)
                            {
                                FileInfo attachInfo = new FileInfo(attachmentPath);
                                long attachmentFileSize = attachInfo.Length;
                                string attachmentStr = "<messageAttachment xml:space=\"preserve\"" + " ";

                                string extention = string.Empty;
                                // Unlike the MAPI loop, the extension here is always taken from
                                // the name after its last dot, or left empty when the name has no
                                // dot.
                                int pos = attachment.Name.LastIndexOf(".");
                                if (pos != -1)
                                {
                                    extention = attachment.Name.Substring(pos + 1);
                                }

                                attachmentStr += "OPFAttachmentContentExtension=" + "\"" + EscapeXmlAttribute(extention) + "\"" + " ";
                                var attachSize = "E4";
                                var attachFileSize = attachmentFileSize.ToString(attachSize);
                                attachmentStr += "OPFAttachmentContentFileSize=" + "\"" + attachFileSize + "\"" + " ";

                                // The content type is the media type part of the attachment's
                                // ContentType.
                                attachmentStr += "OPFAttachmentContentType=" + "\"" + attachment.ContentType.MediaType + "\"" + " ";
                                attachmentStr += "OPFAttachmentName=" + "\"" + EscapeXmlAttribute(attachment.Name) + "\"" + " ";

                                string actual_Path = string.Empty;
                                actual_Path = attachmentPath.Remove(0, strDestFilePath.Length + 1);
                                actual_Path = actual_Path.Replace("\\", "/");

                                // The URL goes through the same relative-path conversion as in the
                                // MAPI loop and depends on the same strDestFilePath prefix.
                                attachmentStr += "OPFAttachmentURL=" + "\"" + EscapeXmlAttribute(actual_Path) + "\"" + "></messageAttachment>";
                                attachmentXML += attachmentStr;
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorString = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + errorString + " CXF004");
                        }
                    }

                    if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
                    {
                        // The list is closed and placed directly before the first
                        // "<OPFMessageCopyBody". If the template lacks that tag, IndexOf gives -1,
                        // Insert throws, and CXF005 is logged with no list written. The attachment
                        // files saved above stay on disk in that case.
                        attachmentXML += "</OPFMessageCopyAttachmentList>";

                        var startFormat = "<OPFMessageCopyBody";
                        int insertPos = str_convert.IndexOf(startFormat, 0);
                        str_convert = str_convert.Insert(insertPos, attachmentXML);
                    }
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF005");
                }
                #endregion Add Attachment

                #region Copy Body
                try
                {
                    string prefixTag = string.Empty;
                    string endTag = string.Empty;

                    // The body type chooses which body element is replaced. An HTML body replaces
                    // the HTML body element and leaves the plain body element as the template had
                    // it.
                    if (mapiMessage.BodyType == BodyContentType.Html)
                    {
                        prefixTag = "<OPFMessageCopyHTMLBody";
                        endTag = "</OPFMessageCopyHTMLBody>";
                    }
                    else
                    {
                        prefixTag = "<OPFMessageCopyBody";
                        endTag = "</OPFMessageCopyBody>";
                    }

                    // The element is found afresh because the attachment list may just have been
                    // inserted before it. The end tag is searched from the start position, so the
                    // first closing tag after this opening is used.
                    int insertStartPos = str_convert.IndexOf(prefixTag, 0);
                    int insertEndPos = str_convert.IndexOf(endTag, insertStartPos);
                    // This makes the cut include the closing tag. For example, if the element
                    // starts at 500 and "</OPFMessageCopyBody>" (21 characters) is found at 520,
                    // the end is 541 and 41 characters are removed.
                    insertEndPos = insertEndPos + endTag.Length;

                    // The old element is removed before the new text is built. Any failure between
                    // here and the Insert, such as a null body, leaves the file without this
                    // element.
                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    string copyBodyStr = string.Empty;
                    string body = string.Empty;

                    if (mapiMessage.BodyType == BodyContentType.Html)
                    {
                        body = mapiMessage.BodyHtml;
                    }
                    else
                    {
                        body = mapiMessage.Body;
                    }

                    // The ampersand is escaped first so that the entities added next are not
                    // escaped twice. For example, "a<b&c" becomes "a&lt;b&amp;c", whereas escaping
                    // "&" last would turn "&lt;" into "&amp;lt;". Quotes are left as they are
                    // because this is element text.
                    body = body.Replace("&", "&amp;");
                    body = body.Replace("<", "&lt;");
                    body = body.Replace(">", "&gt;");

                    copyBodyStr = prefixTag + " xml:space=\"preserve\">" + body + endTag;
                    // The rebuilt element goes back at the same start position, so it sits exactly
                    // where the template's element was.
                    str_convert = str_convert.Insert(insertStartPos, copyBodyStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF006");
                }
                #endregion Copy Body

                #region Copy CC
                try
                {
                    string ccStr = string.Empty;

                    // A CC element is added only when there are CC recipients. Unlike From and To,
                    // no existing element is removed here; the new one is only inserted.
                    if (mailMessage.CC.Count > 0)
                    {
                        ccStr = "<OPFMessageCopyCCAddresses xml:space=\"preserve\">";
                    }

                    // Both the display name and the address are escaped for use in an attribute.
                    // For example, the name Sales & Ops becomes "Sales &amp; Ops". The address
                    // type is written as "0" for every recipient.
                    for (int i = 0; i < mailMessage.CC.Count; i++)
                    {
                        string cc_name = EscapeXmlAttribute(mailMessage.CC[i].User);
                        string cc_address = EscapeXmlAttribute(mailMessage.CC[i].Address);

                        ccStr += "<emailAddress xml:space=\"preserve\" ";
                        ccStr += "OPFContactEmailAddressAddress=" + "\"" + cc_address + "\"" + " ";
                        ccStr += "OPFContactEmailAddressName=" + "\"" + cc_name + "\"" + " ";
                        ccStr += "OPFContactEmailAddressType=\"0\"></emailAddress>";
                    }

                    if (mailMessage.CC.Count > 0)
                    {
                        ccStr += "</OPFMessageCopyCCAddresses>";
                    }

                    if (mailMessage.CC.Count > 0 && ccStr.Length > 0)
                    {
                        // The CC element goes just before the To element. The To section below
                        // finds its own tag again afterwards, so this insertion does not disturb
                        // it.
                        var startFormat = "<OPFMessageCopyToAddresses";
                        int insertPos = str_convert.IndexOf(startFormat, 0);
                        str_convert = str_convert.Insert(insertPos, ccStr);
                    }
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF007");
                }
                #endregion Copy CC

                #region Copy From
                try
                {
                    string startFormat = "<OPFMessageCopyFromAddresses";
                    string endFormat = "</OPFMessageCopyFromAddresses>";

                    // The same cut-and-replace pattern as for the body. A missing start tag gives
                    // -1 and the section fails with CXF008, leaving the template's element in
                    // place.
                    int insertStartPos = str_convert.IndexOf(startFormat, 0);
                    int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                    insertEndPos = insertEndPos + endFormat.Length;

                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    // The From element is rebuilt even when From has no entries, which produces an
                    // empty element.
                    string fromStr = "<OPFMessageCopyFromAddresses" + " xml:space=\"preserve\">";

                    for (int i = 0; i < mailMessage.From.Count; i++)
                    {
                        string from_name = EscapeXmlAttribute(mailMessage.From[i].User);
                        string from_address = EscapeXmlAttribute(mailMessage.From[i].Address);

                        fromStr += "<emailAddress xml:space=\"preserve\" ";
                        fromStr += "OPFContactEmailAddressAddress=" + "\"" + from_address + "\"" + " ";
                        fromStr += "OPFContactEmailAddressName=" + "\"" + from_name + "\"" + " ";
                        fromStr += "OPFContactEmailAddressType=\"0\"></emailAddress>";
                    }

                    fromStr += "</OPFMessageCopyFromAddresses>";

                    str_convert = str_convert.Insert(insertStartPos, fromStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF008");
                }
                #endregion Copy From

                #region Copy To
                try
                {
                    string startFormat = "<OPFMessageCopyToAddresses";
                    string endFormat = "</OPFMessageCopyToAddresses>";

                    int insertStartPos = str_convert.IndexOf(startFormat, 0);
                    int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                    insertEndPos = insertEndPos + endFormat.Length;

                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    string toStr = "<OPFMessageCopyToAddresses" + " xml:space=\"preserve\">";

                    // Each To recipient becomes one emailAddress element, escaped the same way as
                    // the CC and From entries.
                    for (int i = 0; i < mailMessage.To.Count; i++)
                    {
                        string to_name = EscapeXmlAttribute(mailMessage.To[i].User);
                        string to_address = EscapeXmlAttribute(mailMessage.To[i].Address);

                        toStr += "<emailAddress xml:space=\"preserve\" ";
                        toStr += "OPFContactEmailAddressAddress=" + "\"" + to_address + "\"" + " ";
                        toStr += "OPFContactEmailAddressName=" + "\"" + to_name + "\"" + " ";
                        toStr += "OPFContactEmailAddressType=\"0\"></emailAddress>";
                    }

                    // As with From, an empty To list still produces an open and a closing tag with
                    // nothing between them.
                    toStr += "</OPFMessageCopyToAddresses>";

                    str_convert = str_convert.Insert(insertStartPos, toStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF009");
                }
                #endregion Copy To

                #region Copy Subject
                try
                {
                    string startFormat = "<OPFMessageCopySubject";
                    string endFormat = "</OPFMessageCopySubject>";

                    int insertStartPos = str_convert.IndexOf(startFormat, 0);
                    int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                    insertEndPos = insertEndPos + endFormat.Length;

                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    var copyBodyStr = string.Empty;
                    // EscapeXmlText passes null through. Concatenating null adds nothing, so a
                    // message with no subject gets an empty subject element.
                    copyBodyStr = startFormat + " xml:space=\"preserve\">" + EscapeXmlText(mapiMessage.Subject) + endFormat;

                    str_convert = str_convert.Insert(insertStartPos, copyBodyStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF010");
                }
                #endregion Copy Subject

                #region Copy Mod Date
                try
                {
                    string startFormat = "<OPFMessageCopyModDate";
                    string endFormat = "</OPFMessageCopyModDate>";

                    int insertStartPos = str_convert.IndexOf(startFormat, 0);
                    int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                    insertEndPos = insertEndPos + endFormat.Length;

                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    var copyBodyStr = string.Empty;
                    var modDateStr = string.Empty;

                    // The "s" format writes the date as yyyy-MM-ddTHH:mm:ss with no time-zone
                    // offset. Any offset or kind the value carries is therefore not shown in the
                    // output.
                    modDateStr = mapiMessage.DeliveryTime.ToString("s");

                    copyBodyStr = startFormat + " xml:space=\"preserve\">" + modDateStr + endFormat;

                    str_convert = str_convert.Insert(insertStartPos, copyBodyStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF011");
                }
                #endregion Copy Mod Date

                #region Copy Received Time
                try
                {
                    string startFormat = "<OPFMessageCopyReceivedTime";
                    string endFormat = "</OPFMessageCopyReceivedTime>";

                    int insertStartPos = str_convert.IndexOf(startFormat, 0);
                    int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                    insertEndPos = insertEndPos + endFormat.Length;

                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    var copyBodyStr = string.Empty;
                    var modDateStr = string.Empty;

                    // The received time uses the same DeliveryTime value as the modification date
                    // above, so the two elements always hold equal text.
                    modDateStr = mapiMessage.DeliveryTime.ToString("s");

                    copyBodyStr = startFormat + " xml:space=\"preserve\">" + modDateStr + endFormat;

                    str_convert = str_convert.Insert(insertStartPos, copyBodyStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF012");
                }
                #endregion Copy Received Time

                #region Copy Sent Time
                try
                {
                    string startFormat = "<OPFMessageCopySentTime";
                    string endFormat = "</OPFMessageCopySentTime>";

                    int insertStartPos = str_convert.IndexOf(startFormat, 0);
                    int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                    insertEndPos = insertEndPos + endFormat.Length;

                    str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                    var copyBodyStr = string.Empty;
                    var modDateStr = string.Empty;

                    // Unlike the two elements above, the sent time comes from mailMessage.Date,
                    // formatted the same way.
                    modDateStr = mailMessage.Date.ToString("s");

                    copyBodyStr = startFormat + " xml:space=\"preserve\">" + modDateStr + endFormat;

                    str_convert = str_convert.Insert(insertStartPos, copyBodyStr);
                }
                catch (Exception ex)
                {
                    string errorString = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + errorString + " CXF013");
                }
                #endregion Copy Sent Time

                #region Has HTML
                // The flag element is rewritten only for HTML bodies. For any other body type the
                // template's element stays as it was.
                if (mapiMessage.BodyType == BodyContentType.Html)
                {
                    try
                    {
                        string startFormat = "<OPFMessageGetHasHTML";
                        string endFormat = "</OPFMessageGetHasHTML>";

                        int insertStartPos = str_convert.IndexOf(startFormat, 0);
                        int insertEndPos = str_convert.IndexOf(endFormat, insertStartPos);
                        insertEndPos = insertEndPos + endFormat.Length;

                        str_convert = str_convert.Remove(insertStartPos, insertEndPos - insertStartPos);

                        var copyBodyStr = string.Empty;

                        // The element's content becomes the single character 1.
                        copyBodyStr = startFormat + " xml:space=\"preserve\">1" + endFormat;

                        str_convert = str_convert.Insert(insertStartPos, copyBodyStr);
                    }
                    catch (Exception ex)
                    {
                        string errorString = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + errorString + " CXF014");
                    }
                }
                #endregion Has HTML

                byte[] convertedBuyteArray = Encoding.UTF8.GetBytes(str_convert);
                // The whole edited string replaces the template copy at strXMLPath in one write,
                // in UTF-8.
                File.WriteAllBytes(strXMLPath, convertedBuyteArray);
            }
            catch (Exception ex)
            {
                string errorString = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + errorString + " CXF015");
            }
        }

        /// <summary>
        /// Returns a path inside folder for name that no file occupies at the moment of the check.
        /// It throws IOException for names that are empty or would resolve outside folder, and the
        /// callers catch this for each attachment.
        /// </summary>
        private static string GetAttachmentPath(string folder, string name)
        {
            // Only the last path segment of name is kept. For example, "dir/sub/a.txt" becomes
            // "a.txt", and a null name gives null, which the check below rejects.
            string fileName = Path.GetFileName(name);
            string path = folder + "/" + fileName;
            // A trailing separator is added so that a sibling folder sharing the prefix does not
            // pass. For example, "/stage/att2/x" does not start with "/stage/att/".
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A name such as ".." passes GetFileName unchanged. "folder/.." then resolves to the
            // parent, fails the prefix test, and the method throws.
            if (string.IsNullOrEmpty(fileName) || !Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.Ordinal))
            {
                throw new IOException("Invalid attachment file name: " + name);
            }
            // Numbering starts at 2. If "a.txt" is taken, "a (2).txt" is tried, then "a (3).txt",
            // stopping at the first free name. The file itself is created only when the caller
            // saves it.
            for (int n = 2; File.Exists(path); n++)
            {
                path = folder + "/" + Path.GetFileNameWithoutExtension(fileName) + " (" + n + ")" + Path.GetExtension(fileName);
            }
            return path;
        }

        private static string EscapeXmlText(string value)
        {
            // The ampersand is replaced first so the entities added after it are not escaped
            // again. A null input returns null instead of throwing.
            return value?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private static string EscapeXmlAttribute(string value)
        {
            // Double quotes are escaped as well because every attribute here is delimited with
            // double quotes. Apostrophes are left unchanged.
            return EscapeXmlText(value)?.Replace("\"", "&quot;");
        }

        /// <summary>
        /// Packs every file and folder under strFolderPath into a new file at strOLMPath. The first
        /// pass writes one record per entry and remembers each record's start position. The second
        /// pass writes a directory record per entry that points back to its record, and a tail
        /// follows describing the directory. Per-entry failures are logged and skipped; the
        /// outermost failure is rethrown.
        /// </summary>
        private void CreateOLMFile(string strFolderPath, string strOLMPath)
        {
            try
            {
                // offsetList holds the start position of each local record, in write order. The
                // second pass reads it by index, and the tail takes the entry count from its
                // length.
                List<long> offsetList = new List<long>();

                // The search is recursive and returns folders as well as files. This one array
                // drives both passes, so they see the entries in the same order. A missing folder
                // throws here, before any output file is created.
                string[] entries = Directory.GetFileSystemEntries(strFolderPath, "*", SearchOption.AllDirectories);

                // Create OLM file 
                using (FileStream outFileStream1 = File.Create(strOLMPath))
                {
                    // These fixed bytes open every local record. They are written before anything
                    // specific to the entry.
                    byte[] endCode = { 0x50, 0x4B, 0x03, 0x04, 0x2D, 0x00, 0x00, 0x08, 0x00, 0x00 };

                    long numOfFiles = 0;
                    foreach (var entry in entries)
                    {
                        try
                        {
                            string msgFileName = string.Empty;

                            FileInfo fileInfo = new FileInfo(entry);

                            // The stored name is the path relative to strFolderPath. For example,
                            // with folder "/stage", the entry "/stage/Accounts/x.xml" becomes
                            // "Accounts/x.xml".
                            msgFileName = entry.Remove(0, strFolderPath.Length + 1);

                            // Folders are marked by a trailing "/", have no content and record a
                            // size of 0.
                            if (fileInfo.Attributes == FileAttributes.Directory)
                            {
                                msgFileName = msgFileName + "/";
                            }

                            numOfFiles++;

                            // The position is captured before the record's first byte is written,
                            // so the stored offset points at the start of the record. The second
                            // pass writes this offset into the matching directory record.
                            long offset = outFileStream1.Position;

                            offsetList.Add(offset);

                            outFileStream1.Write(endCode, 0, 10);

                            try
                            {
                                // Write header
                                byte[] signatureCode = { 0x23, 0x3E, 0xA7, 0x4C };
                                outFileStream1.Write(signatureCode, 0, 4);
                            }
                            catch (Exception ex)
                            {
                                string errorString = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + errorString + " COF01");
                            }

                            int att_length = 0;

                            try
                            {
                                // Write CRC 
                                if (fileInfo.Attributes != FileAttributes.Directory)
                                {
                                    // The whole file is read into memory for the checksum and read
                                    // again when its contents are appended. If the file changes
                                    // between the two reads, the recorded checksum and size no
                                    // longer describe the data written.
                                    byte[] attachmentData = File.ReadAllBytes(entry);

                                    uint crcValue = Crc32.CountCrc(attachmentData);

                                    //Need to write in reverse order
                                    byte[] dataArray = new byte[4];
                                    // Multi-byte numbers are written least significant byte first.
                                    // For example, the value 0x12345678 is written as 78 56 34 12.
                                    // The file sizes and offsets below use the same order.
                                    dataArray[3] = (byte)((crcValue >> 24) & 0xFF);
                                    dataArray[2] = (byte)((crcValue >> 16) & 0xFF);
                                    dataArray[1] = (byte)((crcValue >> 8) & 0xFF);
                                    dataArray[0] = (byte)((crcValue >> 0) & 0xFF);

                                    outFileStream1.Write(dataArray, 0, 4);

                                    // att_length stays 0 for folders. That 0 is what goes into
                                    // both size fields of the record.
                                    att_length = attachmentData.Length;
                                }
                                else
                                {
                                    // A folder gets four zero bytes where a file gets its
                                    // checksum.
                                    byte[] dataArray = new byte[4];
                                    outFileStream1.Write(dataArray, 0, 4);
                                }
                            }
                            catch (Exception ex)
                            {
                                string errorString = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + errorString + " COF02");
                            }


                            //Write datetime
                            byte[] timeInfo = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                            // The same fixed eight-byte time field is written for every entry.
                            outFileStream1.Write(timeInfo, 0, 8);

                            //Write file name length
                            string fullName = msgFileName;
                            // The length is the UTF-8 byte count, not the character count. For
                            // example, "Accounts/é.xml" is 15 bytes because "é" takes two, so 0F
                            // 00 is written. Lengths above 32767 lose their upper bits in the
                            // short cast.
                            short fileLength = (short)Encoding.UTF8.GetByteCount(fullName);
                            byte[] fileLength1 = new byte[1];
                            fileLength1[0] = (byte)(fileLength);
                            outFileStream1.WriteByte(fileLength1[0]);
                            byte[] fileLength2 = new byte[1];
                            fileLength2[0] = (byte)(fileLength >> 8);
                            outFileStream1.WriteByte(fileLength2[0]);

                            //Write end code
                            byte[] endCodeArray = { 0x14, 0x00 };
                            // Fixed bytes sit between the name length and the name itself.
                            outFileStream1.Write(endCodeArray, 0, 2);

                            //Writing file name
                            byte[] fileName = Encoding.UTF8.GetBytes(fullName);
                            outFileStream1.Write(fileName, 0, fileName.Length);

                            //Write end code
                            byte[] endCode2 = { 0x01, 0x00, 0x10, 0x00 };
                            // Fixed bytes follow the name and come before the two size fields.
                            outFileStream1.Write(endCode2, 0, 4);

                            byte[] fileSizeArray = new byte[4];

                            // The size goes into two fields, each four bytes followed by four zero
                            // bytes, so both read as equal 8-byte values.
                            fileSizeArray[3] = (byte)((att_length >> 24) & 0xFF);
                            fileSizeArray[2] = (byte)((att_length >> 16) & 0xFF);
                            fileSizeArray[1] = (byte)((att_length >> 8) & 0xFF);
                            fileSizeArray[0] = (byte)((att_length >> 0) & 0xFF);

                            outFileStream1.Write(fileSizeArray, 0, 4);
                            byte[] endCode3 = { 0x00, 0x00, 0x00, 0x00 };
                            outFileStream1.Write(endCode3, 0, 4);

                            //Write file size                        
                            outFileStream1.Write(fileSizeArray, 0, 4);

                            //Write end code
                            outFileStream1.Write(endCode3, 0, 4);

                            if (fileInfo.Attributes != FileAttributes.Directory)
                            {
                                // The raw contents follow directly after the header. The next
                                // record therefore starts right after the last content byte.
                                byte[] data = File.ReadAllBytes(entry);
                                outFileStream1.Write(data, 0, data.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorString = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + errorString + " COF03");
                        }
                    }

                    //Write tail header for file info
                    long cdrOffset = outFileStream1.Position;
                    // These fixed bytes open every directory record.
                    byte[] headerFileInfo = { 0x50, 0x4B, 0x01, 0x02, 0x2D, 0x00, 0x0A, 0x00, 0x00, 0x08, 0x00, 0x00 };

                    // offsetIndex pairs each directory record with the first-pass offset at the
                    // same position. It advances only after a record's offset is written, so the
                    // pairing holds as long as an entry that failed before recording its offset
                    // also fails here.
                    int offsetIndex = 0;
                    numOfFiles = 0;

                    foreach (var entry in entries)
                    {
                        try
                        {
                            string msgFileName = string.Empty;

                            FileInfo fileInfo = new FileInfo(entry);

                            msgFileName = entry.Remove(0, strFolderPath.Length + 1);

                            if (fileInfo.Attributes == FileAttributes.Directory)
                            {
                                msgFileName = msgFileName + "/";
                            }

                            numOfFiles++;

                            outFileStream1.Write(headerFileInfo, 0, 12);

                            try
                            {
                                //Write signature
                                byte[] signitureCode = { 0x23, 0x3E, 0xA7, 0x4C };
                                outFileStream1.Write(signitureCode, 0, 4);
                            }
                            catch (Exception ex)
                            {
                                string errorString = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + errorString + " COF04");
                            }

                            int att_length = 0;

                            try
                            {
                                // Write CRC 
                                if (fileInfo.Attributes != FileAttributes.Directory)
                                {
                                    // The file is read and checksummed again rather than reusing
                                    // the first-pass result. The value matches only if the file is
                                    // unchanged since then.
                                    byte[] attachmentData = File.ReadAllBytes(entry);

                                    uint crcValue = Crc32.CountCrc(attachmentData);

                                    //Before writing need to change to backward order
                                    byte[] dataArray = new byte[4];
                                    dataArray[3] = (byte)((crcValue >> 24) & 0xFF);
                                    dataArray[2] = (byte)((crcValue >> 16) & 0xFF);
                                    dataArray[1] = (byte)((crcValue >> 8) & 0xFF);
                                    dataArray[0] = (byte)((crcValue >> 0) & 0xFF);

                                    outFileStream1.Write(dataArray, 0, 4);

                                    att_length = attachmentData.Length;
                                }
                                else
                                {
                                    byte[] dataArray = new byte[4];
                                    outFileStream1.Write(dataArray, 0, 4);
                                }
                            }
                            catch (Exception ex)
                            {
                                string errorString = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + errorString + " COF05");
                            }

                            //Write time info
                            byte[] timeInfo = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                            outFileStream1.Write(timeInfo, 0, 8);

                            //Write file name length
                            string fullName = msgFileName;

                            short fileLength = (short)Encoding.UTF8.GetByteCount(fullName);
                            byte[] fileLength1 = new byte[1];
                            fileLength1[0] = (byte)(fileLength);
                            outFileStream1.WriteByte(fileLength1[0]);
                            byte[] fileLength2 = new byte[1];
                            fileLength2[0] = (byte)(fileLength >> 8);
                            outFileStream1.WriteByte(fileLength2[0]);

                            //Write end code
                            byte[] endCodeArray = { 0x1C, 0x00 };
                            // Directory records carry more fixed fields than local records: these
                            // two bytes, eight zero bytes and six further fixed bytes before the
                            // name.
                            outFileStream1.Write(endCodeArray, 0, 2);

                            //Write end code
                            byte[] endCodeZero = new byte[8];
                            outFileStream1.Write(endCodeZero, 0, 8);

                            //Write end code
                            byte[] endCodeFour = { 0xED, 0x41, 0xFF, 0xFF, 0xFF, 0xFF };
                            outFileStream1.Write(endCodeFour, 0, 6);

                            //Write file name
                            byte[] fileName = Encoding.UTF8.GetBytes(fullName);
                            outFileStream1.Write(fileName, 0, fileName.Length);

                            //Write end code
                            byte[] endCode2 = { 0x01, 0x00, 0x18, 0x00 };
                            // Fixed bytes follow the name, then come the two 8-byte size fields,
                            // laid out as in the local record.
                            outFileStream1.Write(endCode2, 0, 4);

                            byte[] fileSizeArray = new byte[4];

                            //Write att-size
                            fileSizeArray[3] = (byte)((att_length >> 24) & 0xFF);
                            fileSizeArray[2] = (byte)((att_length >> 16) & 0xFF);
                            fileSizeArray[1] = (byte)((att_length >> 8) & 0xFF);
                            fileSizeArray[0] = (byte)((att_length >> 0) & 0xFF);

                            outFileStream1.Write(fileSizeArray, 0, 4);
                            //Write end code
                            byte[] endCode3 = { 0x00, 0x00, 0x00, 0x00 };
                            outFileStream1.Write(endCode3, 0, 4);

                            //Write file size
                            outFileStream1.Write(fileSizeArray, 0, 4);

                            //Write end code
                            outFileStream1.Write(endCode3, 0, 4);

                            //Write local header offset
                            byte[] endCodeFour2 = new byte[8];

                            // The matching local record's start position is written as eight
                            // bytes, least significant first. For example, offset 8000 (0x1F40)
                            // becomes 40 1F 00 00 00 00 00 00.
                            endCodeFour2[7] = (byte)((offsetList[offsetIndex] >> 56) & 0xFF);
                            endCodeFour2[6] = (byte)((offsetList[offsetIndex] >> 48) & 0xFF);
                            endCodeFour2[5] = (byte)((offsetList[offsetIndex] >> 40) & 0xFF);
                            endCodeFour2[4] = (byte)((offsetList[offsetIndex] >> 32) & 0xFF);
                            endCodeFour2[3] = (byte)((offsetList[offsetIndex] >> 24) & 0xFF);
                            endCodeFour2[2] = (byte)((offsetList[offsetIndex] >> 16) & 0xFF);
                            endCodeFour2[1] = (byte)((offsetList[offsetIndex] >> 8) & 0xFF);
                            endCodeFour2[0] = (byte)((offsetList[offsetIndex] >> 0) & 0xFF);

                            outFileStream1.Write(endCodeFour2, 0, 8);
                            offsetIndex++;
                        }
                        catch (Exception ex)
                        {
                            string errorString = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + errorString + " COF06");
                        }
                    }

                    //Write tail header    
                    long cdrTailOffset = outFileStream1.Position;
                    // The position before this block marks where the tail starts. Subtracting
                    // cdrOffset from it gives the directory's size in bytes.
                    byte[] tailHeader = { 0x50, 0x4B, 0x06, 0x06, 0x2C, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x2D, 0x00, 0x0A, 0x00 };
                    try
                    {
                        //Write tail header
                        outFileStream1.Write(tailHeader, 0, tailHeader.Length);
                    }
                    catch (Exception ex)
                    {
                        string errorString = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + errorString + " COF07");
                    }
                    // zeroArray is never written to. It stays all zeros and is reused as padding
                    // of 8, 4 or 3 bytes.
                    byte[] zeroArray = new byte[8];
                    outFileStream1.Write(zeroArray, 0, 8);

                    //Writing file number
                    byte[] fileNumber = new byte[4];
                    // The count is offsetList.Count, meaning the entries whose local record was
                    // started, not entries.Length. It is written twice, each time padded to eight
                    // bytes.
                    fileNumber[3] = (byte)((offsetList.Count >> 24) & 0xFF);
                    fileNumber[2] = (byte)((offsetList.Count >> 16) & 0xFF);
                    fileNumber[1] = (byte)((offsetList.Count >> 8) & 0xFF);
                    fileNumber[0] = (byte)((offsetList.Count >> 0) & 0xFF);

                    outFileStream1.Write(fileNumber, 0, 4);
                    outFileStream1.Write(zeroArray, 0, 4);

                    outFileStream1.Write(fileNumber, 0, 4);
                    outFileStream1.Write(zeroArray, 0, 4);

                    byte[] lengthCDR = new byte[8];

                    //Write CDR
                    lengthCDR[7] = (byte)((cdrTailOffset - cdrOffset) >> 56 & 0xFF);
                    lengthCDR[6] = (byte)((cdrTailOffset - cdrOffset) >> 48 & 0xFF);
                    lengthCDR[5] = (byte)((cdrTailOffset - cdrOffset) >> 40 & 0xFF);
                    lengthCDR[4] = (byte)((cdrTailOffset - cdrOffset) >> 32 & 0xFF);
                    lengthCDR[3] = (byte)((cdrTailOffset - cdrOffset) >> 24 & 0xFF);
                    lengthCDR[2] = (byte)((cdrTailOffset - cdrOffset) >> 16 & 0xFF);
                    lengthCDR[1] = (byte)((cdrTailOffset - cdrOffset) >> 8 & 0xFF);
                    lengthCDR[0] = (byte)((cdrTailOffset - cdrOffset) >> 0 & 0xFF);

                    outFileStream1.Write(lengthCDR, 0, 8);

                    //Write CDR Offset
                    byte[] offsetCDR = new byte[8];
                    // The directory's start position goes into the tail as eight bytes, least
                    // significant first.
                    offsetCDR[7] = (byte)((cdrOffset >> 56) & 0xFF);
                    offsetCDR[6] = (byte)((cdrOffset >> 48) & 0xFF);
                    offsetCDR[5] = (byte)((cdrOffset >> 40) & 0xFF);
                    offsetCDR[4] = (byte)((cdrOffset >> 32) & 0xFF);
                    offsetCDR[3] = (byte)((cdrOffset >> 24) & 0xFF);
                    offsetCDR[2] = (byte)((cdrOffset >> 16) & 0xFF);
                    offsetCDR[1] = (byte)((cdrOffset >> 8) & 0xFF);
                    offsetCDR[0] = (byte)((cdrOffset >> 0) & 0xFF);

                    outFileStream1.Write(offsetCDR, 0, 8);

                    //Write CDR end code
                    byte[] cdrCode = { 0x50, 0x4B, 0x06, 0x07 };

                    try
                    {
                        outFileStream1.Write(cdrCode, 0, cdrCode.Length);
                    }
                    catch (Exception ex)
                    {
                        string errorString = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + errorString + " COF08");
                    }

                    // Four zero bytes follow the marker.
                    outFileStream1.Write(zeroArray, 0, 4);

                    //Write cdr offset
                    offsetCDR[7] = (byte)((cdrTailOffset >> 56) & 0xFF);
                    offsetCDR[6] = (byte)((cdrTailOffset >> 48) & 0xFF);
                    offsetCDR[5] = (byte)((cdrTailOffset >> 40) & 0xFF);
                    offsetCDR[4] = (byte)((cdrTailOffset >> 32) & 0xFF);
                    offsetCDR[3] = (byte)((cdrTailOffset >> 24) & 0xFF);
                    offsetCDR[2] = (byte)((cdrTailOffset >> 16) & 0xFF);
                    offsetCDR[1] = (byte)((cdrTailOffset >> 8) & 0xFF);
                    offsetCDR[0] = (byte)((cdrTailOffset >> 0) & 0xFF);

                    outFileStream1.Write(offsetCDR, 0, 8);
                    // A single fixed byte followed by three zero bytes completes this block.
                    outFileStream1.WriteByte(0x01);
                    outFileStream1.Write(zeroArray, 0, 3);

                    //Write tail end code
                    byte[] footerValue = { 0x50, 0x4B, 0x05, 0x06 };

                    try
                    {
                        outFileStream1.Write(footerValue, 0, footerValue.Length);
                    }
                    catch (Exception ex)
                    {
                        string errorString = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + errorString + " COF09");
                    }

                    //Write end code
                    byte[] endCode4 = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00 };

                    try
                    {
                        // These fixed closing bytes end the file. A write failure here is logged
                        // as COF010 and the file is still closed.
                        outFileStream1.Write(endCode4, 0, endCode4.Length);
                    }
                    catch (Exception ex)
                    {
                        string errorString = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + errorString + " COF010");
                    }

                    outFileStream1.Close();
                }
            }
            catch (Exception ex)
            {
                // This catch covers failures outside the inner blocks, such as the folder scan,
                // File.Create or the unguarded tail writes. Once File.Create has run, a partly
                // written file remains at strOLMPath.
                string errorString = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + errorString + " COF011");
                // The caller keeps the staging tree and reports the run as failed.
                throw;
            }
        }
    }
}
