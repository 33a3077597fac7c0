// Stand-in for Aspose.Words: loads an HTML stream and saves its text as plain text, as a PDF
// (lines and A4 pages laid out through PDFsharp) or as a Word-readable RTF document (SaveFormat.Doc).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using StandIns.Fonts;

namespace Aspose.Words
{
	public enum SaveFormat
	{
		Doc,
		Pdf,
		Text
	}

	public class LoadOptions
	{
		public Encoding Encoding { get; set; }
	}

	public class Document
	{
		readonly List<string> lines = new List<string>();

		public Document(Stream stream, LoadOptions loadOptions)
		{
			// The caller has just written the HTML into the stream.
			stream.Position = 0;
			// A null loadOptions gives a NullReferenceException here, and a null Encoding makes
			// the StreamReader constructor throw, whereas Aspose.Words accepts null load options
			// and, when no encoding is set, detects the encoding itself.
			string html = new StreamReader(stream, loadOptions.Encoding).ReadToEnd();
			const RegexOptions opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			html = Regex.Replace(html, @"<!--.*?-->|<(script|style|head|title)\b.*?</\1\s*>", " ", opt);
			// The line breaks of a <pre> block stay lines.
			html = Regex.Replace(html, @"<pre\b.*?</pre\s*>", m => Regex.Replace(m.Value, @"\r?\n", "<br>"), opt);
			html = Regex.Replace(html, @"\s+", " ");
			html = Regex.Replace(html, @"<(br|/?(p|div|tr|h[1-6]|li|table))\b[^>]*>", "\n", opt);
			html = Regex.Replace(html, @"</t[dh]\s*>", "\t", opt);
			html = WebUtility.HtmlDecode(Regex.Replace(html, @"<[^>]*>", "")).Replace('\u00A0', ' ');
			foreach (string raw in html.Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length > 0 || (lines.Count > 0 && lines[lines.Count - 1].Length > 0))
					lines.Add(line);
			}
			while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
				lines.RemoveAt(lines.Count - 1);
		}

		public void Save(string fileName, SaveFormat saveFormat)
		{
			if (saveFormat == SaveFormat.Text)
				File.WriteAllText(fileName, string.Concat(lines.Select(l => l + "\r\n")), new UTF8Encoding(false));
			else if (saveFormat == SaveFormat.Doc)
				File.WriteAllText(fileName, ToRtf(), Encoding.ASCII);
			else
				SavePdf(fileName);
		}

		string ToRtf()
		{
			var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fswiss Arial;}}\f0\fs20" + "\r\n");
			foreach (string line in lines)
			{
				foreach (char c in line)
				{
					if (c == '\\' || c == '{' || c == '}')
						sb.Append('\\').Append(c);
					else if (c == '\t')
						sb.Append(@"\tab ");
					else if (c > 127)
						sb.Append(@"\u").Append((short)c).Append('?');
					else if (c >= 32)
						sb.Append(c);
				}
				sb.Append("\\par\r\n");
			}
			return sb.Append('}').ToString();
		}

		void SavePdf(string fileName)
		{
			DejaVuFontResolver.Install();
			const double margin = 50, size = 10, lineHeight = 13;
			// Latin text as WinAnsi (the words stay readable in the page content), other text as Unicode.
			bool ansi = lines.TrueForAll(l => l.All(c => c <= 0xFF));
			var font = new XFont("DejaVu Sans", size, XFontStyleEx.Regular, new XPdfFontOptions(ansi ? PdfFontEncoding.WinAnsi : PdfFontEncoding.Unicode));
			using var pdf = new PdfDocument();
			XGraphics gfx = null;
			double y = 0, bottom = 0;
			foreach (string line in Wrap(font, 595 - 2 * margin))
			{
				if (gfx == null || y + lineHeight > bottom)
				{
					gfx?.Dispose();
					PdfPage page = pdf.AddPage();
					page.Size = PdfSharp.PageSize.A4;
					gfx = XGraphics.FromPdfPage(page);
					y = margin;
					bottom = page.Height.Point - margin;
				}
				gfx.DrawString(line, font, XBrushes.Black, margin, y, XStringFormats.TopLeft);
				y += lineHeight;
			}
			gfx?.Dispose();
			pdf.Save(fileName);

			IEnumerable<string> Wrap(XFont f, double max)
			{
				var m = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
				if (lines.Count == 0)
					yield return "";
				foreach (string line in lines)
				{
					string cur = "";
					foreach (string word in line.Replace('\t', ' ').Split(' '))
					{
						string w = word;
						string next = cur.Length == 0 ? w : cur + " " + w;
						if (m.MeasureString(next, f).Width <= max)
						{
							cur = next;
							continue;
						}
						if (cur.Length > 0)
							yield return cur;
						while (w.Length > 1 && m.MeasureString(w, f).Width > max)
						{
							int n = w.Length - 1;
							while (n > 1 && m.MeasureString(w.Substring(0, n), f).Width > max)
								n--;
							yield return w.Substring(0, n);
							w = w.Substring(n);
						}
						cur = w;
					}
					yield return cur;
				}
			}
		}
	}
}
