using System;
using Localization;
using Xunit;

namespace AppTests
{
    public class LocalizationTests
    {
        [Fact]
        public void Translate_KnownKey_ReturnsItsText()
        {
            Assert.Equal("Cancel", Localize.Translate("Action.Cancel"));
        }

        [Fact]
        public void Translate_UnknownKey_ThrowsArgumentException()
        {
            Assert.Throws<ArgumentException>(() => Localize.Translate("Barcode.Error.404"));
        }

        [Fact]
        public void TranslateExtension_WithoutServiceProvider_ReturnsTheText()
        {
            Assert.Equal("Sign in", new TranslateExtension { Text = "Login.Title" }.ProvideValue(null));
        }
    }
}
