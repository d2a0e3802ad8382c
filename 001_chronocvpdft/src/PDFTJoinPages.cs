/*
 * Concatenates the PDFs listed in a job XML into one new PDF, extracting every page of each
 * srcimage file and appending them in order. The output name and document metadata come from the
 * same XML layout that PDFTGenerator reads. A page node's bookmark, when present, becomes an
 * outline entry pointing at the first page taken from that file.
 */
using System;
using System.Xml;

using System.Drawing;
using System.Drawing.Imaging;
using O2S.Components.PDF4NET;
using O2S.Components.PDF4NET.Graphics;

namespace chronocvpdft
{
	class PDFTJoinPages
	{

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
			// SelectNodes yields an empty list rather than null when nothing matches, so the page
			// loop just runs zero times.
			if (nodesPages == null) 
			{
				Console.WriteLine("No input pages");
				return;
			}
			
			PDFDocument doc = new PDFDocument();

			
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
			        
			foreach (XmlNode item in nodesPages) 
			{
				string srcimage = item.Attributes["srcimage"].Value;
				
				// A missing srcimage attribute or an unreadable file throws here outside any
				// catch, so no output is saved.
				O2S.Components.PDF4NET.PDFFile.PDFFile srcPDF = O2S.Components.PDF4NET.PDFFile.PDFFile.FromFile(srcimage);
				
				int i;
				for(i=0;i<srcPDF.PagesCount;i++)
				{
					O2S.Components.PDF4NET.PDFFile.PDFImportedPage tmppage = srcPDF.ExtractPage(i);
					
					doc.AddPage(tmppage);

					try
					{
						String xbookmark = item.Attributes["bookmark"].Value;
						
						// i == 0 limits the bookmark to the first page of this source. A missing
						// attribute throws inside the try and is only logged.
						if((xbookmark != null) && (xbookmark != "") && (i == 0)) 
						{
							doc.ViewerPreferences.DisplayMode = DisplayMode.OutlinesThumbs;

							doc.Outlines.Add(xbookmark,new PDFColor(Color.Black),true, OutlineDisplay.Normal,tmppage, 0);
						}
					}
					catch(Exception exp) 
					{
						System.Console.WriteLine("Exception: " + exp.Message);
					}

				}
			}
			
			try
			{
				doc.SaveToFile(strOutFile);
			}
			catch(Exception exp) 
			{
				System.Console.WriteLine("Exception: " + exp.Message);
			}
		}
		
	}
}
