using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BrateNix;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.TransferStartFailureInformation;
using Localization;
using Xunit;

namespace Tests
{
    public class NodeTests : IDisposable
    {
        private readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "A001")).FullName;
        private readonly Drive m_Drive;

        public NodeTests()
        {
            File.WriteAllBytes(Path.Combine(m_Folder, "C001.MOV"), new byte[1000]);
            File.WriteAllBytes(Path.Combine(m_Folder, "C002.MOV"), new byte[234]);
            m_Drive = new Drive(Path.GetPathRoot(m_Folder), false);
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(m_Folder), true);
            SettingProvider.Instance.ClearRecentSources();
        }

        private static long WaitForSize(Node node)
        {
            for (int i = 0; i < 100 && node.TotalBytesToCopy == -1; i++)
            {
                Thread.Sleep(50);
            }
            return node.TotalBytesToCopy;
        }

        [Fact]
        public void FolderAndFileNodesReportTypePathLabelsAndSize()
        {
            var folderNode = new Node(m_Drive, NodeLocation.SOURCES, new[] { m_Folder });
            string[] files = { Path.Combine(m_Folder, "C001.MOV"), Path.Combine(m_Folder, "C002.MOV") };
            var filesNode = new Node(m_Drive, NodeLocation.SOURCES, files);

            Assert.Equal(NodeType.FOLDER, folderNode.NodeType);
            Assert.Equal(m_Folder, folderNode.CommonPath);
            Assert.Equal("A001", folderNode.StandardLabel);
            Assert.Equal("A001", folderNode.DisplayLabel);
            Assert.Equal(LabelType.STANDARD, folderNode.LabelType);
            Assert.Equal(1234, WaitForSize(folderNode));
            Assert.Equal(m_Folder.Substring(Path.GetPathRoot(m_Folder).Length), SettingProvider.Instance.RecentSources[0]);

            Assert.Equal(NodeType.FILECOLLECTION, filesNode.NodeType);
            Assert.Equal(m_Folder, filesNode.CommonPath);
            Assert.Equal("2 files", filesNode.StandardLabel);
            Assert.Equal(2, filesNode.FilesToCopyCount);
            Assert.Equal(1234, WaitForSize(filesNode));

            Guid identifier = filesNode.Identifier;
            Assert.Equal(identifier, filesNode.Identifier);
            filesNode.CustomLabel = "Card";
            Assert.NotEqual(identifier, filesNode.Identifier);
            Assert.Equal("Card", filesNode.DisplayLabel);
            Assert.Equal(LabelType.CUSTOM, filesNode.LabelType);
            filesNode.ValidateCustomLabelAgainstStandardLabel("Card");
            Assert.Equal("Card", filesNode.DisplayLabel);
            filesNode.CustomLabel = "2 files";
            filesNode.ValidateCustomLabelAgainstStandardLabel("2 files");
            Assert.Equal(LabelType.STANDARD, filesNode.LabelType);
        }

        [Fact]
        public void UserMessageNamesEachBlockingReason()
        {
            var source = new Node(m_Drive, NodeLocation.SOURCES, new[] { m_Folder });
            var destination = new Node(m_Drive, NodeLocation.DESTINATIONS, new[] { Path.Combine(m_Folder, "gone") });
            var sources = new List<Node> { source };

            var notAvailable = new CanNotStartTransferInformation(sources, 0) { Reason = BlockingType.SOURCE_NOT_AVAILABLE };
            var empty = new CanNotStartTransferInformation(sources, 0) { Reason = BlockingType.SOURCE_IS_EMPTY };
            var destinations = new CanNotStartTransferInformation(sources, 0);
            destinations.AddDestinationWithFalseDestinationFolder(destination);
            destinations.AddDestinationWithWriteProtection(destination);

            Assert.Equal(string.Format(Hedge.InvalidSourceNotAvailable, "A001"), notAvailable.GetUserMessage());
            Assert.Equal(string.Format(Hedge.InvalidSourceEmpty, "A001"), empty.GetUserMessage());
            Assert.Equal(BlockingType.WRITEPROTECTED, destinations.Reason);
            string message = destinations.GetUserMessage();
            Assert.StartsWith(string.Format(Hedge.InvalidNodeNotAvailable, Path.Combine(m_Folder, "gone")), message);
            Assert.Contains(string.Format(Hedge.InvalidDestinationWriteProtected, destination.DisplayLabel), message);
            Assert.Throws<ArgumentNullException>(() => new CanNotStartTransferInformation(null, 0));
        }
    }
}
