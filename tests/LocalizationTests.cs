using Localization;
using Xunit;

namespace Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void TextsAreFoundAndFormatted()
        {
            Assert.False(string.IsNullOrEmpty(Hedge.AlertOk));
            Assert.Contains("2026", string.Format(Hedge.AboutDialogCopyRight, 2026));
            Assert.Contains("CARD_01", string.Format(Hedge.InvalidSourceEmpty, "CARD_01"));
        }
    }
}
