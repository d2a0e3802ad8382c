// Stand-in for O2S.Components.PDF4NET, the commercial PDF library that chronocvpdft was written
// against and that no package registry serves. It is not that library: it holds only the members
// that chronocvpdft calls, written from those calls, and hands the PDF work on to PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using O2S.Components.PDF4NET.Graphics;
using O2S.Components.PDF4NET.Graphics.Shapes;
using O2S.Components.PDF4NET.PDFFile;

namespace O2S.Components.PDF4NET
{
	public enum DisplayMode { OutlinesThumbs }

	public enum OutlineDisplay { Normal }

	public class PDFDocument
	{
		internal PdfDocument pdf;
		public List<PDFPage> Pages = new List<PDFPage>();
		public PDFViewerPreferences ViewerPreferences;
		public PDFOutlines Outlines;

		public PDFDocument() : this(new PdfDocument())
		{
		}

		// Opens an existing PDF; its pages are PDFImportedPage objects.
		public PDFDocument(string fileName) : this(PdfReader.Open(fileName, PdfDocumentOpenMode.Import))
		{
			foreach (PdfPage page in pdf.Pages)
			{
				Pages.Add(new PDFImportedPage(page));
			}
		}

		PDFDocument(PdfDocument pdf)
		{
			this.pdf = pdf;
			ViewerPreferences = new PDFViewerPreferences(pdf);
			Outlines = new PDFOutlines(pdf);
		}

		public PdfDocumentInformation DocumentInformation
		{
			get { return pdf.Info; }
		}

		public PDFPage AddPage()
		{
			PDFPage page = new PDFPage(pdf.AddPage());
			Pages.Add(page);
			return page;
		}

		// Copies the page into this document; from then on the object stands for the copy, so an
		// outline given it leads to the page of this document.
		public PDFPage AddPage(PDFImportedPage page)
		{
			page.page = pdf.AddPage(page.page);
			Pages.Add(page);
			return page;
		}

		public void SaveToFile(string fileName)
		{
			pdf.Save(fileName);
		}
	}

	public class PDFViewerPreferences
	{
		PdfDocument pdf;

		internal PDFViewerPreferences(PdfDocument pdf)
		{
			this.pdf = pdf;
		}

		public DisplayMode DisplayMode
		{
			set { pdf.PageMode = PdfPageMode.UseOutlines; }
		}
	}

	public class PDFOutlines
	{
		PdfDocument pdf;

		internal PDFOutlines(PdfDocument pdf)
		{
			this.pdf = pdf;
		}

		// The entry opens the page; the last argument, 0 at every caller, is not used.
		public void Add(string title, PDFColor color, bool open, OutlineDisplay display, PDFPage page, int position)
		{
			pdf.Outlines.Add(title, page.page, open, PdfOutlineStyle.Regular, color.ToXColor());
		}
	}

	// Page coordinates in millimetres.
	public class PDFMMLogicalUnit
	{
		internal const double PointsPerUnit = 72 / 25.4;
	}

	public class PDFPage
	{
		internal PdfPage page;
		PDFGraphics canvas;

		// Null leaves Width, Height and the canvas in points.
		public PDFMMLogicalUnit LogicalUnit;

		internal PDFPage(PdfPage page)
		{
			this.page = page;
		}

		internal double PointsPerUnit
		{
			get { return LogicalUnit == null ? 1 : PDFMMLogicalUnit.PointsPerUnit; }
		}

		public float Width
		{
			get { return (float)(page.Width.Point / PointsPerUnit); }
			set { page.Width = XUnit.FromPoint(value * PointsPerUnit); }
		}

		public float Height
		{
			get { return (float)(page.Height.Point / PointsPerUnit); }
			set { page.Height = XUnit.FromPoint(value * PointsPerUnit); }
		}

		// Made at first use, so that the page has its final size by then.
		public PDFGraphics Canvas
		{
			get
			{
				if (canvas == null)
				{
					canvas = new PDFGraphics(this, XGraphics.FromPdfPage(page));
				}
				return canvas;
			}
		}
	}
}

namespace O2S.Components.PDF4NET.Graphics
{
	public enum FontFace { Arial }

	public class PDFColor
	{
		Color color;

		public PDFColor() : this(Color.Black)
		{
		}

		public PDFColor(Color color)
		{
			this.color = color;
		}

		internal XColor ToXColor()
		{
			return XColor.FromArgb(color.A, color.R, color.G, color.B);
		}
	}

	public class PDFBrush
	{
		internal PDFColor Color;

		public PDFBrush(PDFColor color)
		{
			Color = color;
		}
	}

	public class PDFPen
	{
	}

	public class PDFFont
	{
		static XGraphics measureContext = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards, null);
		internal XFont font;

		public PDFFont(FontFace fontFace, float size)
		{
			if (GlobalFontSettings.FontResolver == null)
			{
				GlobalFontSettings.FontResolver = new LiberationFontResolver();
			}
			font = new XFont(fontFace.ToString(), size);
		}

		// The width of the text in points.
		public float MeasureString(string text)
		{
			return (float)measureContext.MeasureString(text, font).Width;
		}
	}

	// Liberation Sans (Debian's fonts-liberation) has the metrics of Arial.
	class LiberationFontResolver : IFontResolver
	{
		public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
		{
			return new FontResolverInfo("LiberationSans-Regular");
		}

		public byte[] GetFont(string faceName)
		{
			return File.ReadAllBytes("/usr/share/fonts/truetype/liberation/" + faceName + ".ttf");
		}
	}

	public class PDFGraphics
	{
		PDFPage page;
		XGraphics graphics;
		int alpha = 255;

		internal PDFGraphics(PDFPage page, XGraphics graphics)
		{
			this.page = page;
			this.graphics = graphics;
		}

		public void DrawImage(string fileName, float x, float y, float width, float height, float angle, KeepAspectRatio keepAspectRatio)
		{
			DrawImage(fileName, x, y, width, height, angle, keepAspectRatio, -1);
		}

		// A quality from 0 to 100 stores the image as JPEG of that quality; -1 stores it losslessly.
		// The image fills the rectangle; the angle, 0 at every caller, is not applied.
		public void DrawImage(string fileName, float x, float y, float width, float height, float angle, KeepAspectRatio keepAspectRatio, long jpegQuality)
		{
			MemoryStream data = new MemoryStream();
			using (Bitmap bitmap = new Bitmap(fileName))
			{
				if (jpegQuality < 0)
				{
					bitmap.Save(data, ImageFormat.Png);
				}
				else
				{
					EncoderParameters parameters = new EncoderParameters(1);
					parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
					bitmap.Save(data, Array.Find(ImageCodecInfo.GetImageEncoders(), codec => codec.MimeType == "image/jpeg"), parameters);
				}
			}
			data.Position = 0;
			double scale = page.PointsPerUnit;
			graphics.DrawImage(XImage.FromStream(data), x * scale, y * scale, width * scale, height * scale);
		}

		// The text's top left corner is at x, y; the pen, which would outline it, is not drawn.
		public void DrawText(string text, PDFFont font, PDFPen pen, PDFBrush brush, float x, float y)
		{
			XColor color = brush.Color.ToXColor();
			XBrush xbrush = new XSolidBrush(XColor.FromArgb((int)(alpha * color.A), color));
			graphics.DrawString(text, font.font, xbrush, x * page.PointsPerUnit, y * page.PointsPerUnit, XStringFormats.TopLeft);
		}

		// What is drawn after this is transparent by that percentage: 100 is invisible.
		public void SetTransparency(int percent)
		{
			alpha = 255 * (100 - percent) / 100;
		}
	}
}

namespace O2S.Components.PDF4NET.Graphics.Shapes
{
	public enum KeepAspectRatio { None }
}

namespace O2S.Components.PDF4NET.PDFFile
{
	public class PDFFile
	{
		PdfDocument pdf;

		public static PDFFile FromFile(string fileName)
		{
			PDFFile file = new PDFFile();
			file.pdf = PdfReader.Open(fileName, PdfDocumentOpenMode.Import);
			return file;
		}

		public int PagesCount
		{
			get { return pdf.PageCount; }
		}

		public PDFImportedPage ExtractPage(int index)
		{
			return new PDFImportedPage(pdf.Pages[index]);
		}
	}

	public class PDFImportedPage : PDFPage
	{
		internal PDFImportedPage(PdfPage page) : base(page)
		{
		}

		// The image XObjects of the page's resources, in their order there. A 1-bit image comes as
		// Format1bppIndexed, a JPEG one as decoded from its data, any other as 24-bit RGB.
		public Bitmap[] GetImages()
		{
			List<Bitmap> images = new List<Bitmap>();
			PdfDictionary xobjects = page.Resources.Elements.GetDictionary("/XObject");
			if (xobjects != null)
			{
				foreach (string key in xobjects.Elements.Keys)
				{
					PdfDictionary image = xobjects.Elements.GetDictionary(key);
					if (image != null && image.Elements.GetName("/Subtype") == "/Image")
					{
						images.Add(ToBitmap(image));
					}
				}
			}
			return images.ToArray();
		}

		static PdfItem Resolve(PdfItem item)
		{
			return item is PdfReference ? ((PdfReference)item).Value : item;
		}

		// DeviceGray or DeviceRGB samples of 8 bits or 1 bit, or indices of 1, 2, 4 or 8 bits into
		// the lookup table of an Indexed colour space over one of them.
		static Bitmap ToBitmap(PdfDictionary image)
		{
			if (image.Elements.GetName("/Filter") == "/DCTDecode")
			{
				return new Bitmap(new MemoryStream(image.Stream.Value));
			}
			int width = image.Elements.GetInteger("/Width");
			int height = image.Elements.GetInteger("/Height");
			int bits = image.Elements.GetInteger("/BitsPerComponent");
			byte[] data = image.Stream.UnfilteredValue;
			PdfItem space = Resolve(image.Elements["/ColorSpace"]);
			PdfArray indexed = space as PdfArray;
			byte[] lookup = null;
			if (indexed != null && indexed.Elements.GetName(0) == "/Indexed")
			{
				space = Resolve(indexed.Elements[1]);
				PdfItem table = Resolve(indexed.Elements[3]);
				lookup = table is PdfDictionary ? ((PdfDictionary)table).Stream.UnfilteredValue : Array.ConvertAll(((PdfString)table).Value.ToCharArray(), c => (byte)c);
			}
			bool gray = space.ToString() == "/DeviceGray";
			if (!gray && space.ToString() != "/DeviceRGB" || bits != 1 && bits != 8 && (lookup == null || bits != 2 && bits != 4))
			{
				throw new NotSupportedException("image of " + bits + " bits in " + image.Elements["/ColorSpace"]);
			}
			int components = gray ? 1 : 3;
			Bitmap bitmap = new Bitmap(width, height, bits == 1 ? PixelFormat.Format1bppIndexed : PixelFormat.Format24bppRgb);
			if (bits == 1 && lookup != null)
			{
				ColorPalette palette = bitmap.Palette;
				for (int k = 0; k < 2 && k * components < lookup.Length; k++)
				{
					palette.Entries[k] = Color.FromArgb(lookup[k * components], lookup[k * components + (gray ? 0 : 1)], lookup[k * components + (gray ? 0 : 2)]);
				}
				bitmap.Palette = palette;
			}
			BitmapData pixels = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
			int rowLength = (width * bits * (lookup == null ? components : 1) + 7) / 8;
			byte[] row = new byte[pixels.Stride];
			for (int y = 0; y < height; y++)
			{
				if (bits == 1)
				{
					Array.Copy(data, y * rowLength, row, 0, rowLength);
				}
				else
				{
					for (int x = 0; x < width; x++)
					{
						// The pixel's colour is its own samples, or the lookup table's entry that
						// its index names.
						byte[] source = data;
						int start = y * rowLength + x * components;
						if (lookup != null)
						{
							source = lookup;
							start = (data[y * rowLength + x * bits / 8] >> (8 - bits - x * bits % 8) & (1 << bits) - 1) * components;
						}
						// The bitmap's order is blue, green, red.
						for (int c = 0; c < 3; c++)
						{
							row[x * 3 + c] = source[start + (gray ? 0 : 2 - c)];
						}
					}
				}
				Marshal.Copy(row, 0, pixels.Scan0 + y * pixels.Stride, pixels.Stride);
			}
			bitmap.UnlockBits(pixels);
			return bitmap;
		}
	}
}
