/*
 * Checks that translating an unknown key fails with ArgumentException instead of returning text.
 */
using System;
using Localization;
using Xunit;

namespace AppTests
{
    public class LocalizationTests
    {
        [Fact]
        public void Translate_UnknownKey_ThrowsArgumentException()
        {
            Assert.Throws<ArgumentException>(() => Localize.Translate("Barcode.Error.404"));
        }
    }
}
