using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
#if WORD
using Word = Microsoft.Office.Interop.Word;
#else
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
#endif

namespace AlroVik.Tests
{
    public class EpsImportTests
    {
        /// <summary>
        /// The source is stored before it is converted; the conversion needs the palettes, which
        /// need WPF, so only the stored copies are checked here. The Word tests build this file
        /// with WORD defined, for the Word add-in's own EPSModifier.
        /// </summary>
        [Fact]
        public void EachSourceIsStoredApartAndAMissingOneGivesNoPicture()
        {
#if WORD
            Word.Document pres = new Word.Application().Documents.Add();
#else
            PowerPoint.Presentation pres = new PowerPoint.Application().Presentations.Add();
#endif
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "logo.eps");
            Task<string> modify = Task.Run(() => new EPSModifier(missing, pres).Modify());
            Assert.True(modify.Wait(10000));
            Assert.Null(modify.Result);

            string[] stored = new string[2];
            for (int i = 0; i < 2; i++)
            {
                string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                string source = Path.Combine(folder, "logo.eps");
                File.WriteAllText(source, "%!PS-Adobe-3.0 EPSF-3.0\n%%Title: artwork " + i + "\n");
                EPSModifier modifier = new EPSModifier(source, pres);
                Record.Exception(() => modifier.Modify());
                stored[i] = modifier.storedSourceFile;
                Assert.Equal(File.ReadAllText(source), File.ReadAllText(stored[i]));
                Directory.Delete(folder, true);
            }
            Assert.NotEqual(stored[0], stored[1]);
        }
    }
}
