/*
 * Checks that TranslateExtension returns the string for the Multilingual plugin's current culture,
 * swapping that shared culture per case and restoring it afterwards.
 */
using System.Globalization;
using MasterApp.Helpers;
using Plugin.Multilingual;
using Xunit;

namespace MasterApp.Tests
{
    /// <summary>
    /// The culture is a process-wide plugin setting, so this xUnit collection keeps these tests
    /// from running in parallel with others that share it.
    /// </summary>
    [Collection("app statics")]
    public class TranslateTests
    {
        [Theory]
        [InlineData("de-DE", "DataProtection", "Datenschutzerklärung")]
        [InlineData("es-ES", "DataProtection", "Protección de datos")]
        [InlineData("fr-FR", "DataProtection", "Data protection")]
        [InlineData("de-DE", null, "")]
        [InlineData("de-DE", "No_such_key", "No_such_key")]
        public void ProvideValue_gives_the_string_of_the_plugins_culture(string culture, string? key, string expected)
        {
            var device = CrossMultilingual.Current.DeviceCultureInfo;
            CrossMultilingual.Current.DeviceCultureInfo = new CultureInfo(culture);
            try
            {
                Assert.Equal(expected, new TranslateExtension { Text = key }.ProvideValue(null));
            }
            finally
            {
                CrossMultilingual.Current.DeviceCultureInfo = device;
            }
        }
    }
}
