using System;
using System.IO;
using System.Linq;
using PrivoTec;

namespace AlroVik
{
	/// <summary>
	/// Converts spot colours in an EPS to device RGB. Results are cached per stored copy and
	/// palette name.
	/// </summary>
	internal class EPSModifier
	{
        private string sourceFilename;
        public string storedSourceFile;

        private Microsoft.Office.Interop.Word.Document document;

		public EPSModifier(string filename, Microsoft.Office.Interop.Word.Document pres)
		{
			this.document = pres;
			this.sourceFilename = filename;
		}

		/// <summary>
		/// Retries every 3 seconds, at most three times, while the source exists; then the error
		/// is thrown.
		/// </summary>
		private void copyFile(string src, string dst)
		{
			bool done = false;
			int attempts = 0;
			while (!done)
			{
				try
				{
					File.Copy(src, dst, true);
					done = true;
				}
				catch (Exception) when (File.Exists(src) && ++attempts < 3)
				{
					System.Threading.Thread.Sleep(3000);
				}
			}

		}

        /// <summary>
        /// Copies the source under AppData\AlraLio\AlroVik\WordOriginalEPS. An existing copy is
        /// kept; a stored copy with other content belongs to another source with the same base
        /// name, so a numbered name is taken ("logo_1.eps").
        /// </summary>
        private string StoreEPSIfNeeded(string filename)
        {
            string newFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AlraLio";
            if (!Directory.Exists(newFilePath))
            {
                Directory.CreateDirectory(newFilePath);
            }

            newFilePath += "\\AlroVik";
            if (!Directory.Exists(newFilePath))
            {
                Directory.CreateDirectory(newFilePath);
            }

            newFilePath += "\\WordOriginalEPS";
            if (!Directory.Exists(newFilePath))
            {
                Directory.CreateDirectory(newFilePath);
            }

            string folder = newFilePath;
            newFilePath = newFilePath + "\\" + Path.GetFileNameWithoutExtension(filename) + ".eps";
            int count = 1;
            while (File.Exists(newFilePath) && !File.ReadAllBytes(newFilePath).SequenceEqual(File.ReadAllBytes(filename)))
            {
                newFilePath = folder + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + count++ + ".eps";
            }
            if (!File.Exists(newFilePath))
            {
                copyFile(filename, newFilePath);
            }
            
            return newFilePath;
        }
        
        private string pathForConvertedEPS(string sourceFilename, string postfix)
		{
			string newFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AlraLio";
			if (!Directory.Exists(newFilePath))
			{
				Directory.CreateDirectory(newFilePath);
			}

			newFilePath += "\\AlroVik";
			if (!Directory.Exists(newFilePath))
			{
				Directory.CreateDirectory(newFilePath);
			}

			newFilePath += "\\WordEPS";
			if (!Directory.Exists(newFilePath))
			{
				Directory.CreateDirectory(newFilePath);
			}

			// For example, "logo.eps" with palette "P" gives ...\WordEPS\logo_P.eps.
			return newFilePath + "\\" + Path.GetFileNameWithoutExtension(sourceFilename) + "_" + postfix + ".eps";
		}


		public string Modify() 
        {
            try
            {
                storedSourceFile = StoreEPSIfNeeded(this.sourceFilename);
            }
            catch (Exception)
            {
                return null;
            }

            var paletteName = Palettes.SharedInstance(document).CurrentSpotColorPalette.Name;
            var returnFile = this.pathForConvertedEPS(storedSourceFile, paletteName);

            // An existing converted file of this stored copy is reused without converting again.
            if (File.Exists(returnFile))
			{
				return returnFile;
			}

			try
			{
				PrivoTecDocument originalDoc = new PrivoTecDocument(storedSourceFile);
                originalDoc.AddSeparationLookupSpotColorPalette(Palettes.SharedInstance(document).CurrentSpotColorPalette);
				PrivoTecDocument newDoc = originalDoc.GetDocumentByConvertingSpotColorsToDeviceRGB(null);
                PrivoTecError err = newDoc.WriteToFileAtPath(returnFile, PrivoTecDocument.PrivoTecDocumentFileType.kPrivoTecDocumentFileTypeEPS);
				if (err == PrivoTecError.kPrivoTecErrorNoError)
				{
					return returnFile;
				}
			}
			catch (Exception)
			{

			}
			// Null when writing fails or any step throws.
			return null;
		}
	}
}
