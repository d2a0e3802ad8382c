/*
 * Command-line entry point that takes a mode, an input file, an output path and a check value. It
 * verifies the check value, then dispatches to PDFTGenerator, PDFTJoinPages or ImageExtractor. For
 * the two PDF-building modes the output path is deleted first; for EXTRACT_IMAGES it becomes the
 * file name prefix. An unrecognised mode does nothing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;


namespace chronocvpdft
{
	class Program
	{
	
		[STAThread]
		private static void WriteHelp()
		{
			Assembly info = Assembly.Load(Assembly.GetExecutingAssembly().FullName);
			object[] attrs = info.GetCustomAttributes(true);
			foreach (Attribute attr in attrs)
			{
				if (attr is AssemblyTitleAttribute)
				{
					Console.WriteLine("Assembly Title: \t" + (attr as AssemblyTitleAttribute).Title);
				}
				if (attr is AssemblyDescriptionAttribute)
				{
					Console.WriteLine("Assembly Description: \t" + (attr as AssemblyDescriptionAttribute).Description);
				}
				if (attr is AssemblyCopyrightAttribute)
				{
					Console.WriteLine("Assembly Copyright: \t" + (attr as AssemblyCopyrightAttribute).Copyright);
				}
			}
			Console.WriteLine("Assembly Version: \t" + Assembly.GetExecutingAssembly().GetName().Version);
			Console.WriteLine("");
			Console.WriteLine("usage:");
			Console.WriteLine("chronocvpdft.exe [mode] [input file] [result xml] [securitycheck]");
		}
		/// <summary>
		/// Returns the MD5 of the ASCII bytes of input as 32 uppercase hex digits, two per byte via
		/// "X2". Characters outside ASCII become '?' before hashing.
		/// </summary>
		public static string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}

		static void Main(string[] args)
		{
			// Fewer than four arguments only prints help; any extra arguments are ignored.
			if((args==null) || (args.GetLength(0) < 4))
			{
				WriteHelp();
				return;
			}

			string mode = args[0];
			string infile = args[1];
			string outxml = args[2];
			string sec = args[3];

			Console.WriteLine("input file: \t" + infile);
			Console.WriteLine("outxml file: \t" + outxml);
			
			//security stuff
			if(sec!="DEBUG_KEY_PLACEHOLDER")
			{
				// Unless sec equals the fixed value checked above, it must equal the hash of the
				// fixed prefix joined to the input path. sec is upper-cased first, so lowercase
				// hex is accepted as well.
				string strCheckDigest = CalculateMD5Hash("SALT_PLACEHOLDER"+infile);
				sec = sec.ToUpper();
				if(strCheckDigest !=sec)
				{
					Console.WriteLine("");
					Console.WriteLine("Security error");
					return;
				}
			}

			if (mode=="GENERATEPDFT")
			{
				try
				{
					// File.Delete does nothing when the file is absent. It throws for an invalid
					// path or a file in use, and the run then stops.
					File.Delete(outxml);
				}

				catch(Exception exp) 
				{
					Console.WriteLine("");
					Console.WriteLine("File delete error: {0}",exp.ToString());
					return;
				}
				
				PDFTGenerator pdftGEN = new PDFTGenerator();
				pdftGEN.DoGeneratePDFt(infile, outxml);
			}
			else if (mode=="JOINPDFT")
			{
				try
				{
					File.Delete(outxml);
				}

				catch(Exception exp) 
				{
					Console.WriteLine("");
					Console.WriteLine("File delete error: {0}",exp.ToString());
					return;
				}
				
				PDFTJoinPages joinGEN = new PDFTJoinPages();
				joinGEN.DoGeneratePDFt(infile, outxml);
			}
			else if (mode=="EXTRACT_IMAGES")
			{
				ImageExtractor exti = new ImageExtractor();
				exti.ExtractImages(infile,outxml);
			}
		}
	}
}
