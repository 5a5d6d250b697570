/*
 * Checks LocalizedString against the Strings resources: lookup by key, the result for an unknown
 * key, whether a key exists, and lookup only of text wrapped in curly braces.
 */
using Xunit;

namespace Framework.UI.Localization.Tests
{
    public class LocalizedStringTests
    {
        [Fact]
        public void LooksUpAStringByKeyAndGivesThePlaceholderForAMissingKey()
        {
            Assert.Equal("Zoom", LocalizedString.GetStringResource("Zoom"));
            Assert.Equal("ZOOM", Strings.ZoomAllCaps);
            // An unknown key gives the placeholder %s%, not null or an exception.
            Assert.Equal("%s%", LocalizedString.GetStringResource("NoSuchKey"));
        }

        [Fact]
        public void TellsWhetherAKeyExists()
        {
            Assert.True(LocalizedString.DoesStringResourceExist("ZippingEllipsis"));
            Assert.False(LocalizedString.DoesStringResourceExist("NoSuchKey"));
        }

        [Fact]
        public void ResolvesOnlyTextInsideCurlies()
        {
            Assert.Equal("Zip it!", LocalizedString.GetStringResourceIfInsideCurlies("{ZipItEmark}"));
            // Text without braces comes back as it is, even though it is a valid key.
            Assert.Equal("ZipItEmark", LocalizedString.GetStringResourceIfInsideCurlies("ZipItEmark"));
        }
    }
}
