using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace AlroVik.Tests
{
    public class EpsImportTests
    {
        /// <summary>
        /// The source is stored before it is converted; the conversion needs the palettes, which
        /// need WPF, so only the stored copies are checked here.
        /// </summary>
        [Fact]
        public void EachSourceIsStoredApartAndAMissingOneGivesNoPicture()
        {
            PowerPoint.Presentation pres = new PowerPoint.Application().Presentations.Add();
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
