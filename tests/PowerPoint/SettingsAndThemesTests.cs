/*
 * Checks the two settings stores and the theme store. The assembly attribute turns off parallel
 * running for the whole test assembly, because these classes share the settings files, the licence
 * registry key and the print hook.
 */
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlroVik.Tests
{
    public class SettingsAndThemesTests
    {
        public SettingsAndThemesTests()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AppSettings.SettingsFilePath));
        }

        [Fact]
        public void SettingIsReadBackAndMissingKeyThrows()
        {
            AppSettings.Set("LastPaper", "Uncoated");
            AlroVikSettings.Set("CustomColorName", "Custom 7");
            // Lookup is expected to ignore case: the value is stored as LastPaper and read as
            // lastpaper.
            Assert.Equal("Uncoated", AppSettings.Get("lastpaper"));
            Assert.Equal("Custom 7", AlroVikSettings.Get("CustomColorName"));
            Assert.Throws<KeyNotFoundException>(() => AppSettings.Get("NoSuchKey"));
            Assert.Throws<KeyNotFoundException>(() => AlroVikSettings.Get("NoSuchKey"));
        }

        [Fact]
        public void ThemeIsSavedListedAndDeleted()
        {
            BBOfficeTheme theme = new BBOfficeTheme();
            theme.Accent1Color = new BBOfficeThemeColor(10, 20, 30);
            Assert.True(theme.SaveAs("Test Theme"));

            BBOfficeTheme saved = BBOfficeTheme.CustomThemes().Single(t => t.name == "Test Theme");
            // A saved theme is expected to come back with 12 colours, the accent set in code among
            // them.
            Assert.Equal(12, saved.Colors().Count);
            Assert.Equal(theme.Accent1Color.RGB, saved.Accent1Color.RGB);
            Assert.True(saved.isUserTheme);

            Assert.True(theme.Delete("Test Theme"));
            Assert.DoesNotContain(BBOfficeTheme.CustomThemes(), t => t.name == "Test Theme");
        }
    }
}
