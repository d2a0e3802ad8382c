/*
 * Opens an existing PDF with PDF4NET, pulls every embedded bitmap from each page and writes each
 * one to its own file. Single-bit images are saved as TIFF with CCITT Group 4 compression, using
 * the encoder found by GetEncoderInfo, and all others as JPEG. A failure to open the file, to read
 * a page's images or to save one image is printed and skipped.
 */
using System;

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using O2S.Components.PDF4NET;

namespace chronocvpdft
{
	class ImageExtractor
	{
		/// <summary>
		/// Scans the installed GDI+ encoders and returns the first one whose MIME type matches
		/// exactly, or null when none does.
		/// </summary>
		static ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			int j;
			ImageCodecInfo[] encoders;
			encoders = ImageCodecInfo.GetImageEncoders();
			for(j = 0; j  <  encoders.Length; ++j)
			{
				if(encoders[j].MimeType == mimeType)
					return encoders[j];
			}
			return null;
		}
		public void ExtractImages(String infile,String outFiles)
		{
			int i, j;
			
			if (! File.Exists(infile)) 
			{
				Console.WriteLine("File "
					+ infile
					+ " does not exist. Compile and run the Images sample before running this sample.");
				return;
			}
			
			PDFDocument doc;
		
			try 
			{
				doc = new PDFDocument(infile);
			} 
			catch(Exception exp) 
			{
				Console.WriteLine("Error opening file: " + infile + exp.Message);
				return;
			}

			for(i = 0; i < doc.Pages.Count;i++)
			{
				// A page that is not a PDFImportedPage leaves pg null, so GetImages below throws
				// and the catch skips that page.
				O2S.Components.PDF4NET.PDFFile.PDFImportedPage pg = doc.Pages[i] as O2S.Components.PDF4NET.PDFFile.PDFImportedPage;
				
				System.Drawing.Bitmap[] images;
				try
				{
					images = pg.GetImages();
				}
				catch(Exception exp) 
				{
					Console.WriteLine("Error in image: " + i + " " + infile + " " + exp.Message);
					continue;
				}
					
				for(j=0;j<images.Length;j++)
				{
					try
					{
						System.Drawing.Image oImg = images[j];
						// The name is the prefix, a dot, the four-digit page index and the
						// four-digit image index; prefix "out", page 2, image 5 gives
						// "out.00020005". No extension is added.
						String fname = outFiles+String.Format(".{0:0000}",i)+String.Format("{0:0000}",j);
						// CCITT Group 4 compresses bilevel data only, so only 1bpp images take the
						// TIFF path.
						if(oImg.PixelFormat == PixelFormat.Format1bppIndexed)
						{
							// Create an Encoder object based	on the GUID for the	
							// Compression Parameter category.	
							ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/tiff");			
							System.Drawing.Imaging.Encoder myEncoder;
							myEncoder = System.Drawing.Imaging.Encoder.Compression;


							EncoderParameters myEncoderParameters = new EncoderParameters(1);
							EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)EncoderValue.CompressionCCITT4);
							myEncoderParameters.Param[0] = myEncoderParameter;
							oImg.Save(fname, myImageCodecInfo, myEncoderParameters);
						}
						else
						{	
							oImg.Save(fname, ImageFormat.Jpeg);
						}
					}
					catch(Exception exp) 
					{
						Console.WriteLine("Exception: " + infile + " - " + exp.Message);
					}
					// Sits outside the try, so each bitmap is released whether or not its save
					// succeeded.
					images[j].Dispose();

				}
			}
		}
	}
}
