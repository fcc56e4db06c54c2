using IBusinessLogic.Exceptions;
using Localization;
using RalvaRel.UiUtils;
using Xunit;

namespace Tests
{
    public class UserMessageTests
    {
        /// <summary>
        /// A refused drop shows the text of its reason, with the disk or path the engine names.
        /// </summary>
        [Fact]
        public void EachRefusalReasonHasItsMessage()
        {
            Assert.Equal("Destination CARD_01 is write-protected.", new InvalidNodeException(InvalidReasonType.DRIVE_IS_WRITE_PROTECTED, "CARD_01").HandleInvalidNodeException());
            Assert.Equal(Hedge.InvalidDestinationIsFile, new InvalidNodeException(InvalidReasonType.FILE_AS_DESTINATION, "C001.MOV").HandleInvalidNodeException());
            Assert.Equal("/media/CARD_01/A001 is not available.", new InvalidNodeException(InvalidReasonType.PATH_DOES_NOT_EXIST, "/media/CARD_01/A001").HandleInvalidNodeException());
            Assert.Equal("E:\\ is not available.", new InvalidNodeException(InvalidReasonType.DRIVE_DOES_NOT_EXIST, "E:\\").HandleInvalidNodeException());
            Assert.Equal(Hedge.InvalidSourceDifferentRootPaths, new InvalidNodeException(InvalidReasonType.PATHS_ON_DIFFERENT_DRIVES, "BACKUP").HandleInvalidNodeException());

            // Without a known reason the exception's own message is shown.
            var unknown = new InvalidNodeException(InvalidReasonType.UNKNOWN, null);
            Assert.Equal(unknown.Message, unknown.HandleInvalidNodeException());
            Assert.False(string.IsNullOrEmpty(unknown.HandleInvalidNodeException()));
        }
    }
}
