/*
 * Rewrites an EPS file so that each dictionary naming a ZENVIRA spot color found in the current
 * palette is switched from a 4-component DeviceCMYK form to a 3-component DeviceRGB form with the
 * palette's RGB values. The constructor fixes a unique output path, and Modify then streams the
 * source through DoMods into that path. DoMods decodes the whole file as ASCII to find
 * dictionaries by character offset, then seeks back into the input stream to copy the untouched
 * byte ranges verbatim. Only the rewritten dictionaries are re-encoded from text.
 */
using System;
using System.Linq;
using System.Text;

namespace AlroVik
{
    class BBEPSModifier
    {
        string sourceFilename;
        string dstFilename;

        /// <summary>
        /// Passed to Palettes.SharedInstance when looking up spot colors, so the palette used
        /// depends on this document.
        /// </summary>
        Microsoft.Office.Interop.Word.Document document;

        
        public BBEPSModifier(string filename, Microsoft.Office.Interop.Word.Document pres)
        {
            document = pres;
            sourceFilename = filename;
            // The output name is chosen here, at construction, but the file itself is only created
            // when Modify runs.
            dstFilename = pathForConvertedEPS();
        }

        public string Modify() {
            using (System.IO.FileStream streamInput = System.IO.File.OpenRead(sourceFilename))
            using (System.IO.FileStream streamOutput = System.IO.File.Create(dstFilename))
            {
                try
                {
                    DoMods(streamInput, streamOutput);
                }
                catch (Exception)
                {
                    // A failed rewrite leaves no partial output behind.
                    streamOutput.Close();
                    // The output stream is closed before deleting because the open handle from
                    // File.Create would otherwise block the delete; the exception is then rethrown
                    // to the caller.
                    System.IO.File.Delete(dstFilename);
                    throw;
                }
            }

            // The returned path is the new file; the source file is never changed.
            return dstFilename;
                
        }

        private void copyFile(string src, string dst) {
            bool copied = false;
            while (!copied)
            {
                try
                {
                    System.IO.File.Copy(src, dst, true);
                    copied = true;
                }
                catch (Exception)
                {
                    // Retries every three seconds for as long as the copy keeps failing, so the
                    // call blocks until it succeeds.
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
        
        public string pathForConvertedEPS() {
            String baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            baseFolder += "\\Chromavend";
            if (!System.IO.Directory.Exists(baseFolder))
            {
                System.IO.Directory.CreateDirectory(baseFolder);
            }

            baseFolder += "\\ColorMunki Office";
            if (!System.IO.Directory.Exists(baseFolder))
            {
                System.IO.Directory.CreateDirectory(baseFolder);
            }

            baseFolder += "\\EPS";
            if (!System.IO.Directory.Exists(baseFolder))
            {
                System.IO.Directory.CreateDirectory(baseFolder);
            }

            // For a source such as "logo.eps" the base becomes the EPS folder plus "\logo"; if
            // "logo.eps" already exists there, the loop tries "logo_1.eps", then "logo_2.eps", and
            // so on.
            string filename = System.IO.Path.GetFileNameWithoutExtension(sourceFilename);

            baseFolder += "\\" + filename;

            int index = 1;
            string path = baseFolder + ".eps";
            while (System.IO.File.Exists(path))
            {
                path = baseFolder + "_" + index.ToString() + ".eps";
                index++;
            }

            return path;
        }

        private string ReadAllFromStream(System.IO.FileStream fsSource) {
            // Read the source file into a byte array.
            byte[] bytes = new byte[fsSource.Length];
            // The length is cast to int, so the whole file is held in one array and one string.
            int numBytesToRead = (int)fsSource.Length;
            int numBytesRead = 0;
            while (numBytesToRead > 0) {
                // Read may return anything from 0 to numBytesToRead.
                int n = fsSource.Read(bytes, numBytesRead, numBytesToRead);
                // Break when the end of the file is reached.
                if (n == 0)
                    break;
                numBytesRead += n;
                numBytesToRead -= n;
            }
            // ASCII decoding yields one character per byte, so every string index equals the
            // matching byte offset in the file, which DoMods relies on when it seeks. Non-ASCII
            // bytes become '?' in the string only, not in the copied output.
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        // Attempts to read backwards until it finds a particular string.  If it doesn't, it returns -1.
        private int ReadBackwardsTill(string pageContent, int startIndex, string find) {
            // Scans leftward from just before startIndex and returns the start of the nearest
            // preceding match.
            for (int i = startIndex - 1; i > 0; i--) {
                if (pageContent.IndexOf(find, i) == i) {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Unlike ReadBackwardsTill, this returns the index just past the match, so it serves as an
        /// exclusive end; for "&lt;&lt; /A 1 &gt;&gt;" searching "&gt;&gt;" gives 10.
        /// </summary>
        private int ReadForwardTill(string pageContent, int startIndex, string find) {
            for (int i = startIndex; i < pageContent.Length; i++) {
                if (pageContent.IndexOf(find, i) == i) {
                    return i + find.Length;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces length characters at startIndex; for example "abcdef" with start 2, length 2
        /// and "X" gives "abXef".
        /// </summary>
        private string ReplaceStringWithStringInRange(string srcString, int startIndex, int length, string replacement) {
            string outString = srcString.Substring(0, startIndex);
            outString += replacement;
            outString += srcString.Substring(startIndex+length, srcString.Length - (startIndex+length));
            return outString;
        }

        /// <summary>
        /// Any missing piece (name, closing parenthesis, palette match, color space, component
        /// count or component array) returns the dictionary unchanged, so the caller writes the
        /// original text back.
        /// </summary>
        private string ModifyZenviraDictionary(string inputDict) {
            string modifiedString = (string)inputDict.Clone();

            string needle = "/Name (ZENVIRA";
            int start = inputDict.IndexOf(needle);
            if (start < 0) {
                return inputDict;
            }

            int endName = inputDict.IndexOf(")", start);
            if (endName < 0) {
                return inputDict;
            }

            // The extra 1 skips the space after "ZENVIRA". For example, "/Name (ZENVIRA 185 C)"
            // yields "185 C", and then "185" once the suffixes are stripped.
            string name = inputDict.Substring(start + needle.Length + 1, endName - (start + needle.Length + 1));

            // Only a suffix at the end of the name is stripped.
            if (name.EndsWith(" C") || name.EndsWith(" c") || name.EndsWith(" U") || name.EndsWith(" u"))
                name = name.Substring(0, name.Length - 2);


            PrivoTec.PrivoTecSpotColor spotColor = Palettes.SharedInstance(document).CurrentSpotColorPalette.FindSpotColorByNumber(name);

            if (spotColor == null) {
                return inputDict;
            }

            string sourceColorSpace = "/DeviceCMYK";

            int cspaceIndex = inputDict.IndexOf(sourceColorSpace);
            if (cspaceIndex > 0)
            {
                // cspaceIndex comes from inputDict but is applied to modifiedString, which is
                // valid because the clone is still identical at this point.
                modifiedString = ReplaceStringWithStringInRange(modifiedString, cspaceIndex, sourceColorSpace.Length, "/DeviceRGB");
            }
            else
            {
                return inputDict;
            }

            string sourcePcomponents = "/NComponents 4";
            int pcompIndex = modifiedString.IndexOf(sourcePcomponents);
            if (pcompIndex < 0) {
                return inputDict;
            }
            // Three components match the DeviceRGB space set above.
            modifiedString = ReplaceStringWithStringInRange(modifiedString, pcompIndex, sourcePcomponents.Length, "/NComponents 3");
            
            // The first three entries are read as red, green and blue.
            double[] components = spotColor.DeviceRGBColor.components;
            string rgbString = "/Components [ ";
            // Invariant culture keeps '.' as the decimal mark whatever the system locale is; 0.5
            // prints as "0.5000", giving for example "/Components [ 0.5000 0.2500 1.0000 ]".
            rgbString += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}", components[0]) + " ";
            rgbString += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}", components[1]) + " ";
            rgbString += String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000}", components[2]) + " ";
            rgbString += "]";

            string sourceComponents = "/Components [";
            int compStart = modifiedString.IndexOf(sourceComponents);
            if (compStart < 0) {
                return inputDict;
            }
            // The span runs through the first "]" after the opening bracket, and the whole old
            // array is replaced by rgbString.
            int compEnd = modifiedString.IndexOf("]", compStart);
            if (compEnd < 0) {
                return inputDict;
            }
            modifiedString = ReplaceStringWithStringInRange(modifiedString, compStart, compEnd + 1 - compStart, rgbString);

            return modifiedString;
        }

        private void DoMods(System.IO.FileStream inputStream, System.IO.FileStream outputStream) {
            string pageContent = ReadAllFromStream(inputStream);

            
            // Byte offset of the first input byte not yet written to the output.
            int copyTop = 0; 

            while (true) {
                // Searching from copyTop moves on from the end of the previous dictionary, so each
                // dictionary is handled once.
                int zenviraName = pageContent.IndexOf("/Name (ZENVIRA", copyTop);
                if (zenviraName < 0) {
                    break;
                }

                // The dictionary is taken as the nearest "<<" before the name up to the first ">>"
                // after it.
                int beg = ReadBackwardsTill(pageContent, zenviraName, "<<");
                if (beg == -1) {
                    // Leaving the loop here sends everything from copyTop onward to the tail copy
                    // below, unchanged.
                    break;
                }
                int end = ReadForwardTill(pageContent, zenviraName, ">>");
                if (end == -1) {
                    break;
                }

                // Write everything from copyTop to beg here:
                int byPos = 0;
                int numToRead = beg - copyTop;
                // ReadAllFromStream left the position at the end of the file, so the stream is
                // seeked back to copyTop before copying the raw gap.
                inputStream.Seek(copyTop, System.IO.SeekOrigin.Begin);
                byte[] bytes = new byte[numToRead];
                int n = inputStream.Read(bytes, byPos, numToRead);
                outputStream.Write(bytes, 0, bytes.Length);

                // Advancing past ">>" means the original dictionary bytes are never copied; only
                // its replacement is written.
                copyTop = end;

                // Does this color match something in the CXF?  If so, write it here.
                string existingDictionary = pageContent.Substring(beg, end - beg);

                string outputString = ModifyZenviraDictionary(existingDictionary);
                // Only the rewritten dictionary goes through ASCII encoding; all other bytes are
                // copied exactly as read.
                byte[] outputData =  new System.Text.ASCIIEncoding().GetBytes(outputString);

                outputStream.Write(outputData, 0, outputData.Length);
                


            }
            
            // write what's left in buffer:
            if (pageContent.Length - copyTop > 0) {
                // Copies the rest of the input after the last processed dictionary, or the whole
                // file when no dictionary was found.
                int byPos = 0;
                int numToRead = pageContent.Length - copyTop;
                inputStream.Seek(copyTop, System.IO.SeekOrigin.Begin);
                byte[] bytes = new byte[numToRead];
                int n = inputStream.Read(bytes, byPos, numToRead);
                outputStream.Write(bytes, 0, bytes.Length);
            }
        }
    }

}
