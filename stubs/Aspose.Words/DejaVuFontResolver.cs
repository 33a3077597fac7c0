// Part of the stand-ins for Aspose.Words and iText (also compiled into iText): PDFsharp's font
// resolver over Debian's DejaVu fonts (fonts-dejavu-core). Every family asked for is drawn in
// DejaVu Sans (Bold for bold, simulated italic).
using System.IO;
using PdfSharp.Fonts;

namespace StandIns.Fonts
{
	internal class DejaVuFontResolver : IFontResolver
	{
		const string Dir = "/usr/share/fonts/truetype/dejavu/";
		static readonly object sync = new object();

		public static void Install()
		{
			lock (sync)
			{
				if (GlobalFontSettings.FontResolver == null)
					GlobalFontSettings.FontResolver = new DejaVuFontResolver();
			}
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
		{
			return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);
		}

		public byte[] GetFont(string faceName)
		{
			return File.ReadAllBytes(Dir + faceName + ".ttf");
		}
	}
}
