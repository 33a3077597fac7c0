// Stand-in for iText 7: hands the PDF on to PDFsharp. PdfDocument opens the reader's file for
// change; file attachments become embedded files of the document (the catalog's EmbeddedFiles name
// tree); Canvas.ShowTextAligned draws the text on the canvas's page with the font, size, fill colour
// and opacity asked (PDF coordinates from bottom-left); Close saves to the writer's path.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using StandIns.Fonts;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;
using SharpReader = PdfSharp.Pdf.IO.PdfReader;
using SharpOpenMode = PdfSharp.Pdf.IO.PdfDocumentOpenMode;

namespace iText.IO.Font
{
	public class FontProgram
	{
		internal string Name;
	}

	public static class FontProgramFactory
	{
		public static FontProgram CreateFont(string fontProgram)
		{
			// Keeps only the string. iText reads the font program here, from a file or a standard
			// font name, whereas this name is later given to PDFsharp as a family name for the
			// DejaVu font resolver.
			return new FontProgram { Name = fontProgram };
		}
	}
}

namespace iText.Kernel.Font
{
	public class PdfFont
	{
		internal string Name;
	}

	public static class PdfFontFactory
	{
		public static PdfFont CreateFont(iText.IO.Font.FontProgram fontProgram)
		{
			return new PdfFont { Name = fontProgram.Name };
		}
	}
}

namespace iText.Kernel.Colors
{
	public class Color
	{
		internal XColor Value;
	}

	public static class ColorConstants
	{
		public static readonly Color RED = new Color { Value = XColor.FromArgb(255, 0, 0) };
	}
}

namespace iText.Kernel.Geom
{
	public class Rectangle
	{
		/// <summary>
		/// Ignores all four values, unlike iText, which keeps them for the rectangle's getters.
		/// </summary>
		public Rectangle(float x, float y, float width, float height)
		{
		}
	}

	public class PageSize : Rectangle
	{
		public static readonly PageSize A4 = new PageSize(595, 842);

		public PageSize(float width, float height) : base(0, 0, width, height)
		{
		}
	}
}

namespace iText.Kernel.Pdf
{
	public class PdfVersion
	{
		public static readonly PdfVersion PDF_2_0 = new PdfVersion { Number = 20 };
		internal int Number;
	}

	public class WriterProperties
	{
		internal PdfVersion Version;

		public WriterProperties SetPdfVersion(PdfVersion version)
		{
			Version = version;
			return this;
		}
	}

	public class PdfReader
	{
		internal readonly string Path;

		public PdfReader(string filename)
		{
			Path = filename;
		}
	}

	public class PdfWriter
	{
		internal readonly string Path;
		internal readonly WriterProperties Properties;

		public PdfWriter(string filename) : this(filename, new WriterProperties())
		{
		}

		public PdfWriter(string filename, WriterProperties properties)
		{
			Path = filename;
			Properties = properties;
		}
	}

	public class PdfStream
	{
	}

	public class PdfResources
	{
	}

	public class PdfPage
	{
		internal readonly SharpPage Page;

		internal PdfPage(SharpPage page)
		{
			Page = page;
		}

		// A canvas made over this stream draws nothing (the caller draws through page canvases).
		public PdfStream NewContentStreamBefore()
		{
			return new PdfStream();
		}
	}

	public class PdfDocument
	{
		internal readonly SharpDocument Doc;
		readonly PdfWriter writer;

		public PdfDocument(PdfReader reader, PdfWriter writer)
		{
			this.writer = writer;
			Doc = SharpReader.Open(reader.Path, SharpOpenMode.Modify);
			if (writer.Properties.Version != null)
				Doc.Version = Math.Max(Doc.Version, writer.Properties.Version.Number);
		}

		public PdfPage GetFirstPage()
		{
			return GetPage(1);
		}

		public PdfPage GetPage(int pageNum)
		{
			return new PdfPage(Doc.Pages[pageNum - 1]);
		}

		public int GetNumberOfPages()
		{
			return Doc.PageCount;
		}

		public iText.Kernel.Geom.PageSize GetDefaultPageSize()
		{
			return iText.Kernel.Geom.PageSize.A4;
		}

		public void AddFileAttachment(string key, Filespec.PdfFileSpec fs)
		{
			Doc.AddEmbeddedFile(key, new MemoryStream(fs.Bytes));
		}

		public void Close()
		{
			Doc.Save(writer.Path);
			Doc.Dispose();
		}
	}
}

namespace iText.Kernel.Pdf.Filespec
{
	public class PdfFileSpec
	{
		internal byte[] Bytes;

		// The last three (MIME type, parameters, AF relationship) are only ever passed null here.
		public static PdfFileSpec CreateEmbeddedFileSpec(PdfDocument doc, byte[] fileStore, string description, string fileDisplay, object mimeType, object fileParameter, object afRelationshipValue)
		{
			// Keeps only the bytes. The description and display name, which iText writes into the
			// file specification, are dropped, so the attachment is named by its key alone.
			return new PdfFileSpec { Bytes = fileStore };
		}
	}
}

namespace iText.Kernel.Pdf.Extgstate
{
	public class PdfExtGState
	{
		internal float FillOpacity = 1;

		public PdfExtGState SetFillOpacity(float fillingOpacity)
		{
			FillOpacity = fillingOpacity;
			return this;
		}
	}
}

namespace iText.Kernel.Pdf.Canvas
{
	using iText.Kernel.Colors;
	using iText.Kernel.Pdf.Extgstate;

	public class PdfCanvas
	{
		internal readonly SharpPage Page;
		internal XColor Fill = XColors.Black;
		internal float Opacity = 1;
		readonly Stack<(XColor, float)> saved = new Stack<(XColor, float)>();

		public PdfCanvas(PdfStream contentStream, PdfResources resources, PdfDocument document)
		{
		}

		public PdfCanvas(iText.Kernel.Pdf.PdfPage page)
		{
			Page = page.Page;
		}

		public PdfCanvas SetFillColor(Color color)
		{
			Fill = color.Value;
			return this;
		}

		public PdfCanvas SaveState()
		{
			saved.Push((Fill, Opacity));
			return this;
		}

		public PdfCanvas RestoreState()
		{
			(Fill, Opacity) = saved.Pop();
			return this;
		}

		public PdfCanvas SetExtGState(PdfExtGState extGState)
		{
			Opacity = extGState.FillOpacity;
			return this;
		}
	}
}

namespace iText.Layout.Properties
{
	public enum TextAlignment
	{
		CENTER
	}

	public enum VerticalAlignment
	{
		TOP
	}
}

namespace iText.Layout.Element
{
	using iText.Kernel.Font;

	public class Paragraph
	{
		internal readonly string Text;
		internal PdfFont Font;
		internal float FontSize = 12;

		public Paragraph(string text)
		{
			Text = text;
		}

		public Paragraph SetFont(PdfFont font)
		{
			Font = font;
			return this;
		}

		public Paragraph SetFontSize(float fontSize)
		{
			FontSize = fontSize;
			return this;
		}
	}
}

namespace iText.Layout
{
	using iText.Kernel.Pdf.Canvas;
	using iText.Layout.Element;
	using iText.Layout.Properties;

	public class Document
	{
		/// <summary>
		/// Ignores pdfDoc, whereas iText's Document lays out the elements added to it and closes
		/// the PDF document when it is closed.
		/// </summary>
		public Document(iText.Kernel.Pdf.PdfDocument pdfDoc)
		{
		}
	}

	public class Canvas
	{
		readonly PdfCanvas canvas;

		public Canvas(PdfCanvas pdfCanvas, iText.Kernel.Pdf.PdfDocument pdfDocument, iText.Kernel.Geom.Rectangle rootArea)
		{
			// pdfDocument and rootArea are dropped, whereas iText keeps the area as the bounds for
			// layout.
			canvas = pdfCanvas;
		}

		// Draws on the canvas's own page; (x, y) is in PDF points from the bottom-left corner. The
		// program asks only for CENTER and TOP: the middle of the text's top edge is put at (x, y).
		public Canvas ShowTextAligned(Paragraph p, float x, float y, int pageNumber, TextAlignment textAlign, VerticalAlignment vertAlign, float radAngle)
		{
			DejaVuFontResolver.Install();
			var font = new XFont(p.Font.Name, p.FontSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
			using XGraphics gfx = XGraphics.FromPdfPage(canvas.Page, XGraphicsPdfPageOptions.Append);
			XSize size = gfx.MeasureString(p.Text, font);
			double top = canvas.Page.Height.Point - y;
			gfx.RotateAtTransform(-radAngle * 180 / Math.PI, new XPoint(x, top));
			var brush = new XSolidBrush(XColor.FromArgb((int)(canvas.Opacity * 255), canvas.Fill));
			gfx.DrawString(p.Text, font, brush, x - size.Width / 2, top, XStringFormats.TopLeft);
			return this;
		}
	}
}
