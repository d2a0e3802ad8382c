using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace chronocvpdft
{
	// The modes are called as Main calls them once the security check has passed.
	public class ChronocvpdftTests : IDisposable
	{
		string dir = Path.Combine(Path.GetTempPath(), "chronocvpdft-" + Guid.NewGuid().ToString("N"));

		public ChronocvpdftTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		string Run(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		string Main(params string[] args)
		{
			MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			return Run(() => main.Invoke(null, new object[] { args }));
		}

		// A 600 x 300 pixel scan at 150 dpi, 4 x 2 inches, a dark box on white, with its hOCR
		// naming one word in the white below the box.
		string Scan(string name, string word)
		{
			string image = Path.Combine(dir, name + ".jpg");
			MemoryStream data = new MemoryStream();
			using (Bitmap bitmap = new Bitmap(600, 300))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.White);
					graphics.FillRectangle(Brushes.DarkBlue, 100, 100, 200, 40);
				}
				bitmap.Save(data, ImageFormat.Jpeg);
			}
			// Mono's System.Drawing writes no resolution: the JFIF header gets 150 dots per inch.
			byte[] jpeg = data.ToArray();
			jpeg[13] = 1;
			jpeg[14] = jpeg[16] = 0;
			jpeg[15] = jpeg[17] = 150;
			File.WriteAllBytes(image, jpeg);
			File.WriteAllText(Path.Combine(dir, name + ".hocr"), "<html><body><div class='ocr_page'><span class='ocr_line' title='bbox 100 200 300 240'><span class='ocrx_word' id='w1' title='bbox 100 200 300 240; x_wconf 93'>" + word + "</span></span></div></body></html>");
			return image;
		}

		string Job(string output, string pages)
		{
			string job = Path.Combine(dir, Path.GetFileNameWithoutExtension(output) + ".xml");
			File.WriteAllText(job, "<chronocvpdft><document>" + (output == null ? "" : "<outputfilename>" + Path.Combine(dir, output) + "</outputfilename>") + "<Title>Invoices</Title><Author>Scan desk</Author><Subject>Supplier</Subject><Keywords>invoice</Keywords></document><pages>" + pages + "</pages></chronocvpdft>");
			return job;
		}

		string Generate()
		{
			Scan("p1", "Quittung");
			Scan("p2", "Lieferschein");
			string job = Job("scans.pdf", "<page srcimage='" + dir + "/p1.jpg' srchocr='" + dir + "/p1.hocr' bookmark='Receipt' /><page srcimage='" + dir + "/p2.jpg' srchocr='" + dir + "/p2.hocr' bookmark='Delivery note' JPEGCompression='80' />");
			Run(() => new PDFTGenerator().DoGeneratePDFt(job, Path.Combine(dir, "result.xml")));
			return Path.Combine(dir, "scans.pdf");
		}

		static string Poppler(string program, string arguments)
		{
			Process process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, UseShellExecute = false });
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}

		static string PdfToText(string pdf)
		{
			return Poppler("pdftotext", "\"" + pdf + "\" -");
		}

		[Fact]
		public void FewerThanFourArgumentsPrintTheUsage()
		{
			string output = Main("GENERATEPDFT", "job.xml");
			Assert.Contains("Assembly Title: \tchronocvpdft", output);
			Assert.Contains("chronocvpdft.exe [mode] [input file] [result xml] [securitycheck]", output);
		}

		[Fact]
		public void AWrongSecurityCheckIsRefused()
		{
			Scan("p1", "Quittung");
			string job = Job("refused.pdf", "<page srcimage='" + dir + "/p1.jpg' />");
			string output = Main("GENERATEPDFT", job, Path.Combine(dir, "result.xml"), "0123456789ABCDEF0123456789ABCDEF");
			Assert.Contains("Security error", output);
			Assert.False(File.Exists(Path.Combine(dir, "refused.pdf")));
		}

		[Fact]
		public void GeneratePdftMakesASearchablePageOfEachScan()
		{
			string pdf = Generate();
			PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
			Assert.Equal(2, document.PageCount);
			Assert.Equal(4 * 72, document.Pages[1].Width.Point, 1);
			Assert.Equal(2 * 72, document.Pages[1].Height.Point, 1);
			Assert.Equal(new[] { "Receipt", "Delivery note" }, new[] { document.Outlines[0].Title, document.Outlines[1].Title });
			Assert.Equal("Invoices", document.Info.Title);
			Assert.Equal("Scan desk", document.Info.Author);
			Assert.Equal("Supplier", document.Info.Subject);
			Assert.Equal("invoice", document.Info.Keywords);
			string text = PdfToText(pdf);
			Assert.Contains("Quittung", text);
			Assert.Contains("Lieferschein", text);
			// The word starts where its bbox does, 100 pixels or 48 points in, and is not seen.
			Assert.Contains("xMin=\"48.0", Poppler("pdftotext", "-bbox \"" + pdf + "\" -"));
			Poppler("pdftoppm", "-r 36 -png -singlefile \"" + pdf + "\" \"" + dir + "/page\"");
			using (Bitmap page = new Bitmap(Path.Combine(dir, "page.png")))
			{
				for (int x = 24; x < 72; x++)
				{
					Assert.True(page.GetPixel(x, 53).R > 240, "the word is seen at " + x);
				}
			}
		}

		[Fact]
		public void JoinPdftPutsAllPagesInOneDocument()
		{
			string scans = Generate();
			string job = Job("joined.pdf", "<page srcimage='" + scans + "' bookmark='First batch' /><page srcimage='" + scans + "' bookmark='Second batch' />");
			Run(() => new PDFTJoinPages().DoGeneratePDFt(job, Path.Combine(dir, "result.xml")));
			PdfDocument document = PdfReader.Open(Path.Combine(dir, "joined.pdf"), PdfDocumentOpenMode.Import);
			Assert.Equal(4, document.PageCount);
			Assert.Equal(2, document.Outlines.Count);
			Assert.Equal("Second batch", document.Outlines[1].Title);
			Assert.Equal("Invoices", document.Info.Title);
			Assert.Contains("Lieferschein", PdfToText(Path.Combine(dir, "joined.pdf")));
		}

		[Fact]
		public void ExtractImagesSavesEachImageOfEachPage()
		{
			string pdf = Generate();
			string output = Run(() => new ImageExtractor().ExtractImages(pdf, Path.Combine(dir, "img")));
			Assert.DoesNotContain("Exception", output);
			foreach (string name in new[] { "img.00000000", "img.00010000" })
			{
				using (Bitmap image = new Bitmap(Path.Combine(dir, name)))
				{
					Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
					Assert.Equal(new Size(600, 300), image.Size);
					Color box = image.GetPixel(200, 120);
					Assert.True(box.B > 100 && box.R < 60, box.ToString());
				}
			}
		}

		[Fact]
		public void BadInputIsReportedAndWritesNothing()
		{
			string job = Job(null, "<page srcimage='" + dir + "/p1.jpg' />");
			Assert.Contains("No input docoutputfilename node", Run(() => new PDFTGenerator().DoGeneratePDFt(job, "result.xml")));
			Assert.Contains("No input docoutputfilename node", Run(() => new PDFTJoinPages().DoGeneratePDFt(job, "result.xml")));
			Assert.Contains("does not exist", Run(() => new ImageExtractor().ExtractImages(Path.Combine(dir, "missing.pdf"), Path.Combine(dir, "img"))));
			Assert.Single(Directory.GetFiles(dir));
		}
	}
}
