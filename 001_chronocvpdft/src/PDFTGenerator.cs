/*
 * Builds a PDF from a job XML in which each page node names a scanned image. That image fills one
 * page sized from its pixel count and resolution, and an optional hOCR file supplies words that
 * are drawn as text over it. DoGeneratePDFt reads the document metadata and the page list, then
 * for each page sets its size in millimetres, draws the image, adds an optional bookmark and calls
 * DrawHOCR. DrawHOCR loads the hOCR XML and hands it to populate_hocr, which walks every node
 * recursively and places each ocrx_word at its bbox via px_tomm. DoGeneratePDFt fills the static
 * fonts array before any page is processed, and populate_hocr relies on that.
 */
using System;

using System.IO;
using System.Xml;

using System.Drawing;
using System.Drawing.Imaging;
using O2S.Components.PDF4NET;
using O2S.Components.PDF4NET.Graphics;
using O2S.Components.PDF4NET.Graphics.Shapes;

namespace chronocvpdft
{
	class PDFTGenerator
	{
		/// <summary>
		/// Arial at sizes 1 through 128, with index i holding size i+1. The array is refilled at
		/// the start of each DoGeneratePDFt call and read by populate_hocr to choose a size for
		/// each word.
		/// </summary>
		static PDFFont[] fonts = new PDFFont[128];
		static PDFFont fontText = new PDFFont(FontFace.Arial, 10);
		static PDFBrush blackBrush = new PDFBrush(new PDFColor());
		
		public void DoGeneratePDFt(String infile, String outxml)
		{
			String strOutFile = "";
			
			XmlTextReader macroreader = null;
			XmlDocument macrodoc = null;

			macroreader = new XmlTextReader(infile);
			macroreader.XmlResolver = null;
			macrodoc = new XmlDocument();
			macroreader.WhitespaceHandling = WhitespaceHandling.None;    
			macrodoc.Load(macroreader);
			macroreader.Close();
		
			XmlNode nodeOutputFilename = macrodoc.SelectSingleNode(@"//chronocvpdft/document/outputfilename");
			if (nodeOutputFilename == null) 
			{
				Console.WriteLine("No input docoutputfilename node");
				return;
			}
			else
			{
				strOutFile = nodeOutputFilename.InnerText;
				Console.WriteLine("Generating PDF: " + strOutFile);
			
			}
			XmlNodeList nodesPages = macrodoc.SelectNodes(@"//chronocvpdft/pages/page");
			// SelectNodes returns an empty list, not null, when nothing matches, so a job with no
			// pages just skips the loop below.
			if (nodesPages == null) 
			{
				Console.WriteLine("No input pages");
				return;
			}
			
			PDFDocument doc = new PDFDocument();

			int i;
			for(i=0;i<fonts.Length;i++)
			{
				fonts[i] = new PDFFont(FontFace.Arial, (1+i));
			}
			
			XmlNode nodeTitle = macrodoc.SelectSingleNode(@"//chronocvpdft/document/Title");
			if(nodeTitle != null)
			{
				doc.DocumentInformation.Title = nodeTitle.InnerText;
			}

			XmlNode nodeAuthor = macrodoc.SelectSingleNode(@"//chronocvpdft/document/Author");
			if(nodeAuthor != null)
			{
				doc.DocumentInformation.Author = nodeAuthor.InnerText;
			}

			XmlNode nodeSubject = macrodoc.SelectSingleNode(@"//chronocvpdft/document/Subject");
			if(nodeSubject != null)
			{
				doc.DocumentInformation.Subject = nodeSubject.InnerText;
			}
			
			XmlNode nodeKeywords = macrodoc.SelectSingleNode(@"//chronocvpdft/document/Keywords");
			if(nodeKeywords != null)
			{
				doc.DocumentInformation.Keywords  = nodeKeywords.InnerText;
			}

			doc.DocumentInformation.Creator = "ScanSuite (http://www.scansuite.example)";
			        
			int page_count = 1;
			foreach (XmlNode item in nodesPages) 
			{
				// A page node without srcimage makes this throw outside any catch, which ends the
				// run before the document is saved.
				string srcimage = item.Attributes["srcimage"].Value;

				string srchocr = null;

				try
				{
					// When srchocr is absent, the indexer yields null and .Value throws. The catch
					// logs this and srchocr stays null, so the page gets no text layer.
					srchocr = item.Attributes["srchocr"].Value;
				}
				catch(Exception exp) 
				{
					System.Console.WriteLine("Exception " + exp.Message);
				}

				System.Drawing.Image image           = new Bitmap(srcimage);
				// Physical size is pixels divided by dots per inch, times 25.4; 2480 px at 300 dpi
				// gives 209.97 mm. The page uses a millimetre unit below, so these values apply
				// directly.
				double width_inmm  = (image.Width / image.HorizontalResolution *25.4);
				double height_inmm = (image.Height / image.VerticalResolution *25.4);

				PDFPage pagePDF = doc.AddPage();

				// "0" stands for "no JPEGCompression attribute given" and selects the DrawImage
				// overload without a quality value.
				String strJPEGQuality = "0";

				try
				{
					String xbookmark = item.Attributes["bookmark"].Value;

					if((xbookmark != null) && (xbookmark != "")) 
					{
						// Set whenever any page has a bookmark, so the viewer opens with the
						// outline pane. Each entry points at the current page.
						doc.ViewerPreferences.DisplayMode = DisplayMode.OutlinesThumbs;
							
						doc.Outlines.Add(xbookmark,new PDFColor(Color.Black),true, OutlineDisplay.Normal,pagePDF, 0);
					}
				}
				catch(Exception exp) 
				{
					System.Console.WriteLine("Exception " + exp.Message);
				}
				
				try
				{
					String x_JPEGCOMPRESSION = item.Attributes["JPEGCompression"].Value;

					if((x_JPEGCOMPRESSION!= null) && (x_JPEGCOMPRESSION!= ""))
					{
						strJPEGQuality = x_JPEGCOMPRESSION;
					}
				}
				catch(Exception exp) 
				{
					System.Console.WriteLine("Exception " + exp.Message);
				}
				
				PDFMMLogicalUnit mmUnit = new PDFMMLogicalUnit();

				pagePDF.LogicalUnit = mmUnit;
				pagePDF.Width  = (float)width_inmm;
				pagePDF.Height = (float)height_inmm;

				System.Console.WriteLine("Processing page (" + width_inmm.ToString() + " x " + height_inmm.ToString() + "): " + page_count.ToString());

				if(strJPEGQuality != "0")
				{
					// The attribute text goes through Convert.ToInt16, so a non-numeric value
					// throws here, outside any catch.
					pagePDF.Canvas.DrawImage(srcimage, 0, 0, pagePDF.Width, pagePDF.Height, 0, KeepAspectRatio.None, Convert.ToInt16(strJPEGQuality));
				}
				else
				{
					pagePDF.Canvas.DrawImage(srcimage, 0, 0, pagePDF.Width, pagePDF.Height, 0, KeepAspectRatio.None);
				}
	
				if(srchocr!=null)
				{
					DrawHOCR(pagePDF, srchocr, image.HorizontalResolution, image.VerticalResolution);
				}
				// DrawImage is given the path, not this Bitmap; the Bitmap was needed only for its
				// size and resolution.
				image.Dispose();
				page_count++;
			}

			//Save document
			try
			{
				// A save failure is printed, not rethrown.
				doc.SaveToFile(strOutFile);
			}
			catch(Exception exp) 
			{
				System.Console.WriteLine("Exception " + exp.Message);
			}
		}
	
		/// <summary>
		/// Converts pixels at a given dots per inch to millimetres; 600 px at 300 dpi gives 50.8.
		/// </summary>
		private static float px_tomm(int px,float resinch)
		{
			return (float)(px/resinch *25.4);
		}

		/// <summary>
		/// Depth-first walk over every descendant of item. It returns false only when item is null,
		/// otherwise true.
		/// </summary>
		private static bool populate_hocr(System.Xml.XmlNode item, PDFPage pagePDF, double pw_res, double ph_res)
		{
			if (item == null)  
			{
				return false;
			}

			foreach (System.Xml.XmlNode childNode in item) 
			{
				// Text nodes have null Attributes and are only recursed into.
				if(childNode.Attributes!=null)
				{
					try
					{
						// An element without a class attribute throws here. The catch logs it, and
						// the recursion below still runs, so that element's children are still
						// visited.
						string xclass = childNode.Attributes["class"].Value;

							if((xclass!=null) && (xclass=="ocrx_word"))
							{
								System.Console.WriteLine("parsing xword: " + childNode.InnerText);

							
								Rectangle rect = new Rectangle();

								string xid = childNode.Attributes["id"].Value;
								string xtitle = childNode.Attributes["title"].Value;


								// An hOCR title holds semicolon-separated properties. Only bbox is
								// used; x_wconf is matched and ignored.
								foreach (string part in xtitle.Split(';')) 
								{    
									string tmp = part.Trim();

									if(tmp.Substring(0,8)=="x_wconf ")
									{
									}
									else if(tmp.Substring(0,5)=="bbox ")
									{
										string[] tmp2 = tmp.Split(' ');
										if(tmp2.Length>=5)
										{
											// bbox lists x0 y0 x1 y1, so rect.Width and
											// rect.Height receive the right and bottom edges, and
											// rect.Width - rect.X is the word's width in pixels.
											rect.X = System.Convert.ToInt32(tmp2[1]);
											rect.Y = System.Convert.ToInt32(tmp2[2]);
											rect.Width = System.Convert.ToInt32(tmp2[3]);
											rect.Height = System.Convert.ToInt32(tmp2[4]);
										}
										// Tries sizes from smallest up and draws with the first
										// whose measured width, divided by 2.7, exceeds the word's
										// width in mm; a 300 px word at 300 dpi is 25.4 mm wide.
										// If no size qualifies, the word is not drawn.
										for(int i=0; i<fonts.Length;i++)
										{
											float resFONT = fonts[i].MeasureString(childNode.InnerText)/2.7f;
											float resPX = px_tomm(rect.Width-rect.X,(float)pw_res);
											if(resFONT> resPX)
											{
												// The text is anchored at the bbox's top-left
												// corner, with horizontal and vertical resolutions
												// converted separately.
												pagePDF.Canvas.DrawText(childNode.InnerText, fonts[i], null, blackBrush, px_tomm(rect.X, (float)pw_res), px_tomm(rect.Y, (float)ph_res));
												break;
											}
										}
									}
								}
							}
					}
					catch(Exception exp) 
					{
						System.Console.WriteLine("Exception " + exp.Message);
					}
				}
				
				if(childNode.HasChildNodes)
				{
					populate_hocr(childNode,pagePDF, pw_res, ph_res);
				}
			}
			return true;
		}
		
		private static bool DrawHOCR(PDFPage pagePDF, String srchocr, double pw_res, double ph_res)
		{
			XmlReader reader = null;
			System.Xml.XmlDocument docHOCR = null;

			System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.None;
			settings.ProhibitDtd = false;
			settings.XmlResolver = null;
			try
			{
				// If Create throws, docHOCR stays null and populate_hocr returns false. If Load
				// throws, an empty document is walked and nothing is drawn.
				reader = XmlReader.Create(srchocr, settings);
				docHOCR = new System.Xml.XmlDocument();
				docHOCR.Load(reader);
				reader.Close();
			}
			catch(Exception exp) 
			{
				System.Console.WriteLine("Exception " + exp.Message);
			}
			
			// Set before populate_hocr, so it applies to every word drawn on this page's canvas.
			pagePDF.Canvas.SetTransparency(100);

			return populate_hocr(docHOCR, pagePDF, pw_res, ph_res);
		}
	}
}
