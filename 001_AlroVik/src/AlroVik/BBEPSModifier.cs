/*
 * Rewrites an EPS file so that each dictionary containing a "/Name (ZENVIRA" colour whose number
 * is in the presentation's current spot palette becomes a three-component DeviceRGB colorspace
 * holding that colour's RGB values. The constructor fixes the destination path at once, and Modify
 * opens both files and passes them to DoMods. DoMods reads the whole source as ASCII text to find
 * each dictionary, but copies the bytes between dictionaries straight from the source stream. Each
 * dictionary goes through ModifyZenviraDictionary, which returns it unchanged when any expected
 * token is missing or the colour is not in the palette.
 */
using System;
using System.Globalization;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;
using System.IO;
using System.Threading;

namespace AlroVik
{
    /// <summary>
    /// Modification of EPS file content in order to allow for external color editing
    /// </summary>
    class BBEPSModifier
    {
        /// <summary>
        /// Input EPS path; it also supplies the base name of the output file.
        /// </summary>
        private String sourceFilename;
        /// <summary>
        /// Output path, chosen once in the constructor and returned by Modify.
        /// </summary>
        private String dstFilename;
        /// <summary>
        /// In the shown code this is used only to look up the shared spot colour palette for this
        /// presentation.
        /// </summary>
        private Presentation pptPresentation;

        public BBEPSModifier(String filename, Presentation pres)
        {
            pptPresentation = pres;
            sourceFilename = filename;
            // pathForConvertedEPS reads sourceFilename, so sourceFilename must be assigned first;
            // only the path is chosen here, and Modify creates the file itself.
            dstFilename = pathForConvertedEPS();
        }
        public String Modify()
        {
            // File.Create creates or truncates the output file; both streams are disposed when the
            // block ends, after DoMods has finished seeking in the source.
            using (FileStream sourceStream = File.OpenRead(sourceFilename))
            using (FileStream dstStream = File.Create(dstFilename))
            {
                try
                {
                    DoMods(sourceStream, dstStream);
                }
                catch (Exception)
                {
                    // A failed modification leaves no partial output behind.
                    dstStream.Close();
                    // The stream is closed first because Windows will not delete a file that is
                    // still open; disposing the already closed stream afterwards does nothing.
                    File.Delete(dstFilename);
                    // Rethrows the original exception, so the caller still sees why the conversion
                    // failed.
                    throw;
                }
            }
            // Reached only after DoMods succeeds; the caller gets the path of the written copy,
            // not of the source.
            return dstFilename;
        }
        private void copyFile( String src, String dst )
        {
            bool copied = false;
            // Retries the copy, overwriting dst, and pauses three seconds after every failure of
            // any kind; the method returns only once File.Copy succeeds.
            while (!copied)
            {
                try
                {
                    File.Copy(src, dst, true);
                    copied = true;
                }
                catch (Exception)
                {
                    Thread.Sleep(3000);
                }
            }
        }
        /// <summary>
        /// Builds a unique name under AppData\AlraLio\ColorMunki Office\EPS. For example,
        /// "logo.eps", then "logo_1.eps", then "logo_2.eps", and so on.
        /// </summary>
        public String pathForConvertedEPS()
        {
            // Each folder level is created in turn when missing, so the EPS folder exists before
            // any file name is tested.
            String dstDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AlraLio";
            if (!Directory.Exists(dstDir))
                Directory.CreateDirectory(dstDir);
            dstDir += "\\ColorMunki Office";
            if (!Directory.Exists(dstDir))
                Directory.CreateDirectory(dstDir);
            dstDir += "\\EPS";
            if (!Directory.Exists(dstDir))
                Directory.CreateDirectory(dstDir);

            String filenameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilename);
            dstDir += "\\" + filenameWithoutExtension;
            // count starts at 1, so the first name collision yields "_1".
            int count = 1;
            String dstFile = dstDir + ".eps";
            while (File.Exists(dstFile))
            {
                dstFile = dstDir + "_" + count.ToString() + ".eps";
                count++;
            }
            return dstFile;
        }
        private String ReadAllFromStream(FileStream fsSource)
        {
            // One buffer is sized from Length. Reading starts at the stream's current position,
            // which is 0 for a freshly opened file, and leaves the stream at its end, so DoMods
            // seeks before each copy.
            Byte[] bytes = new Byte[fsSource.Length];
            int numBytesToRead = (int)fsSource.Length;
            int numBytesRead = 0;
            
            while (numBytesToRead > 0)
            {
                // Read may return anything from 0 to numBytesToRead.
                int n = fsSource.Read(bytes, numBytesRead, numBytesToRead);

                // Break when the end of the file is reached.
                if (n == 0)
                    break;

                numBytesRead += n;
                numBytesToRead -= n;
            }

            // ASCII decoding gives exactly one char per byte, which is what lets DoMods use string
            // indices as byte offsets; bytes above 127 become '?', but only the rewritten
            // dictionaries reach the output through this string.
            String res = System.Text.Encoding.ASCII.GetString(bytes);
            return res;
        }
        private int ReadBackwardsTill(String pageContent, int startIndex, String find)
        {
            int res = -1;
            // Scans leftwards, starting one character before startIndex, and returns the index
            // where find begins, or -1 when no match is found.
            for (int i = startIndex - 1; i > 0; i--)
            {
                if (pageContent.IndexOf(find, i) == i)
                {
                    res = i;
                    break;
                }
            }
            return res;
        }
        private int ReadForwardTill( String pageContent, int startIndex, String find ) 
        {
            int res = -1;
            // Returns the index just past the first occurrence of find at or after startIndex, or
            // -1 when there is none; for ">>" found at 40 the result is 42.
            for ( int i = startIndex; i < pageContent.Length; i++ )
            {
                if ( pageContent.IndexOf( find, i ) == i )
                {
                    res = i + find.Length;
                    break;
                }
            }
            return res;
        }
        private String ReplaceStringWithStringInRange(String srcString, int startIndex, int length, String replacement )
        {
            // Keeps the text before startIndex, inserts replacement, then keeps the text after
            // startIndex + length; for "abcdef", 2, 2, "X" the result is "abXef".
            String res = srcString.Substring( 0, startIndex );
            res += replacement;
            res += srcString.Substring(startIndex + length, srcString.Length - (startIndex + length));
            return res;
        }

        private String ModifyZenviraDictionary( String inputDict ) 
        {
            // res collects the edits while inputDict stays untouched, so every early return hands
            // back the original dictionary with none of the partial changes.
            String res = (String)inputDict.Clone();
            String matchStr = "/Name (ZENVIRA";
            int nameStartIndex = inputDict.IndexOf(matchStr);
            if ( nameStartIndex < 0 ) 
            {
                return inputDict;
            }
            int nameEndIndex = inputDict.IndexOf(")", nameStartIndex);
            if ( nameEndIndex < 0 )
            {
                return inputDict;
            }
            // The extra +1 skips the space after "ZENVIRA". For example, "/Name (ZENVIRA 185 C)"
            // yields "185 C", and then "185" once the suffix is removed.
            String name = inputDict.Substring( nameStartIndex + matchStr.Length + 1, nameEndIndex - (nameStartIndex + matchStr.Length + 1) );

            // Only a coated/uncoated suffix at the end of the name is removed.
            if (name.EndsWith(" C") || name.EndsWith(" c") || name.EndsWith(" U") || name.EndsWith(" u"))
                name = name.Substring(0, name.Length - 2);
            // The number string, such as "185", must match a colour in the current spot palette;
            // with no match the dictionary is left as it was.
            PrivoTec.PrivoTecSpotColor matchingSpot = Palettes.SharedInstance(pptPresentation).CurrentSpotColorPalette.FindSpotColorByNumber( name );
            if ( matchingSpot == null ) 
            {
                return inputDict;
            }

            //Change colorspace to DeviceRGB, it's a little better
            String deviceCMYKStr = "/DeviceCMYK";
            int deviceCMYKStartIndex = inputDict.IndexOf( deviceCMYKStr );
            if ( deviceCMYKStartIndex > 0 )
            {
                // "/DeviceRGB" is one character shorter than "/DeviceCMYK", so every later search
                // runs on res rather than on inputDict to keep the indices valid.
                res = ReplaceStringWithStringInRange( res, deviceCMYKStartIndex, deviceCMYKStr.Length, "/DeviceRGB" );
            }
            else
            {
                return inputDict;
            }

            //Components must be 3 now.
            String nComponentsStr = "/NComponents 4";
            int numComponentsStartIndex = res.IndexOf( nComponentsStr );
            if ( numComponentsStartIndex < 0 )
            {
                return inputDict;
            }
            res = ReplaceStringWithStringInRange( res, numComponentsStartIndex, nComponentsStr.Length, "/NComponents 3" );

            //Replace Colorspace and Components in Tint Tranform
            double[] deviceRGBColor = matchingSpot.DeviceRGBColor.components;
            // For components 1, 0.5 and 0, the string built here is "/Components [ 1.0000 0.5000
            // 0.0000 ]"; only the first three entries of the array are used.
            String tintTransComponentsStr = "/Components [ ";
            tintTransComponentsStr += String.Format(CultureInfo.InvariantCulture, "{0:0.0000}", deviceRGBColor[0]) + " ";
            tintTransComponentsStr += String.Format(CultureInfo.InvariantCulture, "{0:0.0000}", deviceRGBColor[1]) + " ";
            tintTransComponentsStr += String.Format(CultureInfo.InvariantCulture, "{0:0.0000}", deviceRGBColor[2]) + " ";
            tintTransComponentsStr += "]";
            String beginTintTransComponentsStr = "/Components [";
            int compStartIndex = res.IndexOf( beginTintTransComponentsStr );
            if ( compStartIndex < 0 )
            {
                return inputDict;
            }
            // The first "]" after the opening bracket closes the old component list.
            int compEndIndex = res.IndexOf( "]", compStartIndex );
            if ( compEndIndex < 0 )
            {
                return inputDict;
            }

            // Replaces everything from "/Components [" through the first "]" with the three RGB
            // values, written with four decimals and a '.' whatever the user's locale.
            res = ReplaceStringWithStringInRange( res, compStartIndex, ( compEndIndex + 1 - compStartIndex ), tintTransComponentsStr );

            return res;
        }


        /// <summary>
        /// Writes the input to the output, with each ZENVIRA dictionary replaced. The dictionary
        /// runs from the nearest "&lt;&lt;" before its name to the first "&gt;&gt;" after it. The
        /// bytes between dictionaries are copied from the stream.
        /// </summary>
        private void DoMods(FileStream inputStream, FileStream outputStream)
        {
            //Read entire Stream
            String strInput = ReadAllFromStream(inputStream);
            // Because ASCII decoding gives one char per byte, this length equals the file's length
            // in bytes.
            int inputLength = strInput.Length;
            // startingIndex marks the first byte that has not yet been written to the output.
            int startingIndex = 0;

            while (true)
            {
                
                // Each search starts after the previous dictionary, so the ZENVIRA names are
                // handled one at a time in file order.
                int nameStartIndex = strInput.IndexOf("/Name (ZENVIRA", startingIndex);
                if (nameStartIndex < 0)
                {
                    // When no further dictionary can be bounded, the loop stops and the code after
                    // it copies the rest of the file unchanged.
                    break;
                }
                int dictStartIndex = ReadBackwardsTill(strInput, nameStartIndex, "<<");
                if (dictStartIndex == -1)
                {
                    break;
                }
                int dictEndIndex = ReadForwardTill(strInput, nameStartIndex, ">>");
                if (dictEndIndex == -1)
                {
                    break;
                }

                // Copies the raw bytes from the last written position up to the dictionary's "<<";
                // for example, with "<<" at 100 and startingIndex 0, bytes 0 to 99 are copied.
                int bufferSize = dictStartIndex - startingIndex;
                inputStream.Seek(startingIndex, SeekOrigin.Begin);
                byte[] copyBuffer = new byte[bufferSize];
                inputStream.Read(copyBuffer, 0, bufferSize);
                outputStream.Write(copyBuffer, 0, copyBuffer.Length);
                
                // dictEndIndex already points past ">>", so the next copy starts right after this
                // dictionary.
                startingIndex = dictEndIndex;

                String inputDict = strInput.Substring(dictStartIndex, dictEndIndex - (dictStartIndex));

                String replacementDict = ModifyZenviraDictionary(inputDict);

                // The replacement is encoded as ASCII, one byte per char, in the same way the
                // input was decoded.
                byte[] replacementBytes = new System.Text.ASCIIEncoding().GetBytes(replacementDict);
                outputStream.Write(replacementBytes, 0, replacementBytes.Length);

            }
            // Copies the tail after the last dictionary, or the whole file when no dictionary was
            // found.
            if (inputLength - startingIndex > 0)
            {
                int bytesToCopy = inputLength - startingIndex;
                inputStream.Seek(startingIndex, SeekOrigin.Begin);
                byte[] finalCopyBuf = new byte[bytesToCopy];
                inputStream.Read(finalCopyBuf, 0, bytesToCopy);
                outputStream.Write(finalCopyBuf, 0, finalCopyBuf.Length);
            }
        }
    }
}
