/*
 * Collects why a transfer cannot start: the source nodes, destinations rejected as unavailable or
 * write-protected, and an overall Reason. Each Add method records a destination and overwrites
 * Reason with its own type, so Reason reflects the most recent addition. The source reasons are
 * set only by assigning the public Reason field. GetUserMessage then builds localized text: either
 * one source line or one line per recorded destination.
 */
using IBusinessLogic.Entities.Nodes;
using Localization;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace IBusinessLogic.Entities.TransferStartFailureInformation
{
    public class CanNotStartTransferInformation
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public List<InvalidDestination> InvalidDestinations { get; private set; }
        public List<Node> Sources { get; private set; }

        /// <summary>
        /// Public field. GetUserMessage checks it first, and any value other than the two source
        /// reasons falls through to the destination list.
        /// </summary>
        public BlockingType Reason;

        /// <summary>
        /// Rejects a null source list; the destination list starts empty.
        /// </summary>
        public CanNotStartTransferInformation(List<Node> sources, long totalRequiredAmount)
        {

            if (sources == null)
            {
                throw new ArgumentNullException("The source list is null");
            }

            this.Sources = sources;
            InvalidDestinations = new List<InvalidDestination>();
        }

        public void AddDestinationWithFalseDestinationFolder(Node destination)
        {
            InvalidDestinations.Add(new InvalidDestination(destination, BlockingType.DESTINATION_NOT_AVAILABLE));
            Reason = BlockingType.DESTINATION_NOT_AVAILABLE;
        }

        public void AddDestinationWithWriteProtection(Node destination)
        {
            InvalidDestinations.Add(new InvalidDestination(destination, BlockingType.WRITEPROTECTED));
            Reason = BlockingType.WRITEPROTECTED;
        }

        public string GetUserMessage()
        {
            StringBuilder messageBuilder = null;

            // Source messages use only the first source's label, so Sources must be non-empty when
            // Reason is a source reason, or indexing throws.
            if (Reason == BlockingType.SOURCE_NOT_AVAILABLE)
            {
                messageBuilder = new StringBuilder(string.Format(Hedge.InvalidSourceNotAvailable, Sources[0].DisplayLabel));
            }
            else if (Reason == BlockingType.SOURCE_IS_EMPTY)
            {
                messageBuilder = new StringBuilder(string.Format(Hedge.InvalidSourceEmpty, Sources[0].DisplayLabel));
            }
            else
            {
                // Each line depends on its own entry rather than on Reason, so a mixed list prints
                // both kinds. The first line starts the builder. Each later one adds a newline to
                // end the previous line, then its own text and a newline; for example, A then B
                // gives "A", newline, "B", newline.
                foreach (var invalidDestination in InvalidDestinations)
                {
                    switch (invalidDestination.BlockReason)
                    {
                        case BlockingType.DESTINATION_NOT_AVAILABLE:
                            {
                                // Unavailable destinations are named by their first path and
                                // write-protected ones by DisplayLabel, so Paths must be non-empty
                                // here.
                                string newLine = string.Format(Hedge.InvalidNodeNotAvailable, invalidDestination.DestinationNode.Paths[0]);

                                if (messageBuilder == null)
                                {
                                    messageBuilder = new StringBuilder(newLine);
                                }
                                else
                                {
                                    messageBuilder.AppendLine();
                                    messageBuilder.AppendLine(newLine);
                                }
                                break;
                            }
                        case BlockingType.WRITEPROTECTED:
                            {
                                string newLine = string.Format(Hedge.InvalidDestinationWriteProtected, invalidDestination.DestinationNode.DisplayLabel);

                                if (messageBuilder == null)
                                {
                                    messageBuilder = new StringBuilder(newLine);
                                }
                                else
                                {
                                    messageBuilder.AppendLine();
                                    messageBuilder.AppendLine(newLine);
                                }
                                break;
                            }
                        default:
                            {
                                // Unknown reasons are logged and skipped, adding nothing to the
                                // message.
                                m_Logger.Error($"Unknown reason {invalidDestination.BlockReason}");
                                break;
                            }
                    }
                }
            }

            // If no reason or known destination has been recorded, messageBuilder is still null
            // here and an empty message is returned.
            return messageBuilder?.ToString() ?? string.Empty;
        }
    }


    public class InvalidDestination
    {
        public BlockingType BlockReason { get; private set; }
        public Node DestinationNode { get; private set; }
        /// <summary>
        /// Throws when the node is null, so every entry has a node for GetUserMessage to read.
        /// </summary>
        public InvalidDestination(Node destinationNode, BlockingType reason)
        {
            DestinationNode = destinationNode ?? throw new ArgumentNullException("destination drive is null");
            BlockReason = reason;
        }
    }
}
