using System;

namespace IBusinessLogic.Entities.Nodes
{
    /// <summary>
    ///     The destination node
    /// </summary>
    public class DestinationNode
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DestinationNode" /> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="index">The index.</param>
        /// <exception cref="ArgumentNullException">Node is null</exception>
        public DestinationNode(Node node, int index)
        {
            Index = index;
            // The drive is checked before any other member is used; a null node itself still
            // throws NullReferenceException on this line.
            Drive = node.Drive ?? throw new ArgumentNullException("Node is null");
            CreationTime = node.LocationSet;
            Identifier = node.Identifier;
            DisplayLabel = node.DisplayLabel;

            // Null-conditional makes this false when Paths is null, so Paths[0] is only read when
            // at least one path exists.
            if (node.Paths?.Length > 0)
            {
                Path = node.Paths[0];
                // A path ending in a separator, such as a drive root, gives an empty file name,
                // which the next check treats as unusable.
                CalculatedLabel = LongPath.Path.GetFileName(node.Paths[0]);
            }

            // Falls back to the drive root and standard label when there is no path or the first
            // path yields an empty label, overwriting Path set above.
            if (node.Paths == null || node.Paths.Length == 0 || CalculatedLabel == string.Empty)
            {
                Path = node.Drive.Name;
                CalculatedLabel = node.StandardLabel;
            }
        }

        /// <summary>
        /// Gets or sets the number of bytes to kee reserved on the drive.
        /// To avoid problems a destination drive should hold endough space available for the source,
        /// so enough can be copied.
        /// </summary>
        /// <value>
        /// The reserved number of bytes of the drive.
        /// </value>
        public long ReservedNumberOfBytesOnTheDrive
        {
            // Reads and writes go straight to the shared Drive, so every node on that drive sees
            // the same reserved amount.
            get => Drive.ReservedNumberOfBytes;
            set => Drive.ReservedNumberOfBytes = value;
        }

        /// <summary>
        ///     Gets the drive
        /// </summary>
        /// <value>
        ///     The drive
        /// </value>
        public Drive Drive { get; }

        /// <summary>
        ///     Gets the display label
        /// </summary>
        /// <value>
        ///     The display label
        /// </value>
        public string DisplayLabel { get; }

        /// <summary>
        ///     Gets the calculated label.
        /// </summary>
        /// <value>
        ///     The calculated label.
        /// </value>
        public string CalculatedLabel { get; }

        /// <summary>
        /// Gets the location creation time.
        /// </summary>
        /// <value>
        /// The location creation time.
        /// </value>
        public CustomDateTime CreationTime { get; }

        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        public Guid Identifier { get; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; }

        /// <summary>
        ///     Gets the index.
        /// </summary>
        /// <value>
        ///     The index.
        /// </value>
        public int Index { get; }
    }
}
