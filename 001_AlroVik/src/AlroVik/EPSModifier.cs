/*
 * Converts the spot colours in an EPS file to device RGB using the presentation's current
 * spot-colour palette, and caches both the source and the result in the user's application-data
 * folder. Modify first copies the source into a store keyed by name and content. It then derives
 * an output path from the stored copy's name and the palette name. An existing output is returned
 * at once; otherwise the stored copy is loaded, given the palette, converted and written as EPS.
 * Failures while storing or converting end as a null return.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Threading;
using System.Management;
using PrivoTec;
using Microsoft.Office.Interop.PowerPoint;

namespace AlroVik
{
    /// <summary>
    /// Holds the source path and presentation for one conversion; Modify sets storedSourceFile to
    /// the path of the stored copy.
    /// </summary>
    class EPSModifier
    {
        private string sourceFilename;
        public string storedSourceFile=null;
        private Presentation pptPresentation;

        public EPSModifier(string filename, Presentation pres)
        {
            pptPresentation = pres;
            sourceFilename = filename;
        }

        /// <summary>
        /// Retries every 3 s, at most three times, while the source exists; then the error is
        /// thrown.
        /// </summary>
        void copyFile(string src, string dst)
        {
            bool copied = false;
            int attempts = 0;
            
            while (!copied)
            {
                try
                {
                    System.IO.File.Copy(src, dst, true);
                    copied = true;

                }
                catch (Exception) when (File.Exists(src) && ++attempts < 3)
                {
                    // The prefix increment in the filter counts failures: the first two sleep and
                    // retry, and the third propagates, so there are three copy attempts and at
                    // most two 3 s waits.
                    Thread.Sleep(3000); 
                }
            }
            
        }

        /// <summary>
        /// Keyed by file name without extension. A stored copy with other content belongs to
        /// another file of the same name, so a numbered name is taken ("logo_1.eps"). An existing
        /// copy is never replaced.
        /// </summary>
        private string StoreEPSIfNeeded(string filename)
        {
            // Nested folders under the roaming application-data folder are created as needed, and
            // stored copies are kept apart from converted outputs.
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AlraLio";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            directory = directory + "\\AlroVik";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            directory = directory + "\\PowerPointOriginalEPS";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string storedPath = directory + "\\" + Path.GetFileNameWithoutExtension(filename) +".eps";
            int count = 1;
            // Each candidate is compared byte for byte with the source, so the loop ends at the
            // first name that is free or already holds identical content.
            while (File.Exists(storedPath) && !File.ReadAllBytes(storedPath).SequenceEqual(File.ReadAllBytes(filename)))
            {
                storedPath = directory + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + count++ + ".eps";
            }
            if (!File.Exists(storedPath))
            {
                copyFile(filename,storedPath);
            }
            return storedPath;
        }
        /// <summary>
        /// One output file per stored copy and palette name, so "logo.eps" with palette "Coated"
        /// gives "logo_Coated.eps".
        /// </summary>
        private string pathForConvertedEPS(string sourceFilename, string postfix)
        {
            string directory = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AlraLio";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            directory = directory + "\\AlroVik";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            directory = directory + "\\PowerPointEPS";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory + "\\" + Path.GetFileNameWithoutExtension(sourceFilename) + "_" + postfix + ".eps";
        }
        /// <summary>
        /// Storing comes first because both the output name and the conversion input come from the
        /// stored copy, not the original path.
        /// </summary>
        public string Modify()  // Returns name of converted file 
        {
            try
            {
                storedSourceFile = StoreEPSIfNeeded(sourceFilename);
            }
            catch (Exception)
            {
                // On failure storedSourceFile keeps its earlier value, which is null on a first
                // call.
                return null;
            }

            // The palette name is part of the output name, so each palette gets its own cached
            // result for the same source.
            string paletteName = Palettes.SharedInstance(pptPresentation).CurrentSpotColorPalette.Name;
            
            string outFilename = pathForConvertedEPS(storedSourceFile, paletteName);
            // A cached result for this stored copy is returned without converting again.
            if (File.Exists(outFilename))
            {
                return outFilename;
            }
            try
            {
                PrivoTecDocument raw = new PrivoTecDocument(storedSourceFile);
                // The current palette is attached to the document before its spot colours are
                // converted to device RGB and the result is written as EPS.
                raw.AddSeparationLookupSpotColorPalette(Palettes.SharedInstance(pptPresentation).CurrentSpotColorPalette);
                PrivoTecDocument newDoc = raw.GetDocumentByConvertingSpotColorsToDeviceRGB(null);
                PrivoTecError writeRes = newDoc.WriteToFileAtPath(outFilename, PrivoTecDocument.PrivoTecDocumentFileType.kPrivoTecDocumentFileTypeEPS);

                // Any write status other than no error returns null, as does any exception while
                // loading or converting.
                if (writeRes == PrivoTecError.kPrivoTecErrorNoError)
                {
                    return outFilename;
                }
                else
                {

                    return null;
                }
            }
            catch (Exception)
            { 
            
                return null;
            }
            
            

        }
    }
}
