/*
 * Represents one transfer source, built either from a server-side Node or from a finished
 * destination folder, and copies the drive, paths, labels and a work flow that has default
 * patterns applied. During processing StateToNotify keeps the most severe outcome reported.
 * NotifyDone later turns that outcome into one system notification, made from NotificationName and
 * a status text, but only when the notification setting is on and the OS is Windows 10 or later.
 * SourceType derives a coarse category from the node type and, for disks, from drive properties.
 */
using System;
using IBusinessLogic.Entities.WorkFlow;
using log4net;
using Connect;
using RalvaRel.Utilities.Notification;
using System.Reflection;
using System.IO;
using BrateNix;

namespace IBusinessLogic.Entities.Nodes
{
    public class SourceNode : INode
    {
        /// <summary>
        /// Logger instance to provide logging to file.
        /// </summary>
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing field for StateToNotify; it starts as NONE, the enum default.
        /// </summary>
        private NodeNotifyingState m_StateToNotify;

        public Drive Drive { get; private set; }

        public Guid Identifier { get; private set; }

        public Guid ConnectIdentifier { get; private set; }

        public string[] Paths { get; set; }

        public string CommonPath { get; private set; }

        public string DisplayLabel { get; private set; }

        public NodeType NodeType { get; set; }

        public string StandardLabel { get; private set; }

        public bool IsStandardLabel { get; private set; }

        public string CalculatedLabel { get; private set; }

        public WorkFlowCopy WorkFlow { get; private set; }

        public CustomDateTime CreationTime { get; private set; }

        public NodeNotifyingState StateToNotify
        {
            get => m_StateToNotify;
            // Keeps the most severe state by enum order NONE < COMPLETED < WARNINGS < FAILED.
            // FAILED always overwrites, and NONE always overwrites as a reset. COMPLETED only
            // replaces NONE or COMPLETED, and WARNINGS only replaces states up to WARNINGS.
            // Example: WARNINGS then COMPLETED leaves WARNINGS, and FAILED then WARNINGS leaves
            // FAILED.
            set
            {
                switch (value)
                {
                    case NodeNotifyingState.NONE:
                    case NodeNotifyingState.FAILED:
                        m_StateToNotify = value;
                        break;

                    case NodeNotifyingState.COMPLETED:
                        if (m_StateToNotify <= NodeNotifyingState.COMPLETED) m_StateToNotify = value;
                        break;

                    case NodeNotifyingState.WARNINGS:
                        if (m_StateToNotify <= NodeNotifyingState.WARNINGS) m_StateToNotify = value;
                        break;
                }
            }
        }


        /// <summary>
        /// Initialize a client node based on corresponding server node
        /// </summary>
        public SourceNode(Node node)
        {
            // Throws ArgumentNullException when the node has no drive; a null node fails earlier
            // with NullReferenceException when Drive is read.
            Drive = node.Drive ?? throw new ArgumentNullException("Node is null");
            Identifier = node.Identifier;
            CreationTime = node.LocationSet;
            DisplayLabel = node.DisplayLabel;
            StandardLabel = node.StandardLabel;
            CalculatedLabel = node.CalculatedSourceLabel;
            // Ordinal comparison; when the labels differ, NotificationName returns DisplayLabel as
            // is.
            IsStandardLabel = node.DisplayLabel == node.StandardLabel;
            NodeType = node.NodeType;
            Paths = node.Paths;
            CommonPath = node.CommonPath;
            // A new identifier per instance, so two SourceNodes made from the same Node share
            // Identifier but not ConnectIdentifier.
            ConnectIdentifier = Guid.NewGuid();

            // For a whole disk the node's paths are replaced by the single drive Name, so Paths[0]
            // refers to the drive.
            if (NodeType == NodeType.DISK) Paths = new[] { node.Drive.Name };
            
            // node.WorkFlow must be non-null here, otherwise this throws NullReferenceException.
            WorkFlow = WorkFlowHelper.WithDefaultPatterns(node.WorkFlow.DeepCopy());
        }


        /// <summary>
        /// Treats a destination as a single folder source at finalDestinationPath. CommonPath, the
        /// standard and calculated labels and WorkFlow stay null, ConnectIdentifier stays
        /// Guid.Empty and IsStandardLabel stays false, so NotificationName returns DisplayLabel for
        /// such nodes.
        /// </summary>
        public SourceNode(DestinationNode destinationNode, string finalDestinationPath)
        {
            CreationTime = destinationNode.CreationTime;
            Identifier = destinationNode.Identifier;
            DisplayLabel = destinationNode.DisplayLabel;
            NodeType = NodeType.FOLDER;
            Paths = new[] { finalDestinationPath };
            Drive = destinationNode.Drive;
        }

        public void NotifyDone()
        {
            // Does nothing when the NotificationEnabled setting is false.
            if (!SettingProvider.Instance.GetSetting("NotificationEnabled").GetValue<bool>()) return;

            // Compares by OSVersion enum order; versions ordered before Windows 10 get no
            // notification.
            if (SettingProvider.Instance.OSVersion >= Utilities.OperatingSystem.OSVersion.Windows_10) ProcessTransferFinishedNotification();
        }

        private void ProcessTransferFinishedNotification()
        {
            try
            {
                // Nothing was recorded, so no notification is sent; because of this return the
                // status text is never empty below.
                if (StateToNotify == NodeNotifyingState.NONE) return;

                // Any exception here, including one from building the logo Uri, is logged and not
                // rethrown, so a failed notification does not reach the caller.
                NotificationHelper.SendNotification(
                    SettingProvider.Instance.OSVersion,
                    "Hedge",
                    NotificationName,
                    NotificationStatusDescription,
                    new Uri(SettingProvider.Instance.CompleteLogoPath)
                );
            }
            catch (Exception e)
            {
                m_Logger.Error($"Exception occured while trying to send a notification: {e.Message}");
            }
        }

        public string NotificationName
        {
            get
            {
                // A custom label is shown as is; for a standard label a name is derived from the
                // node when the label is empty.
                if (!IsStandardLabel) return DisplayLabel;


                switch (NodeType)
                {
                    case NodeType.DISK:
                        return (String.IsNullOrEmpty(DisplayLabel)) ? Drive.VolumeName : DisplayLabel;
                    case NodeType.FILE:
                        // Takes the text after the last backslash: @"C:\clips\a.mov" gives
                        // "a.mov"; with no backslash LastIndexOf returns -1, so the whole path is
                        // kept.
                        return (String.IsNullOrEmpty(DisplayLabel)) ? Paths[0].Substring(Paths[0].LastIndexOf(@"\") + 1) : DisplayLabel;
                    case NodeType.FOLDER:
                        // Starts the substring at the last backslash itself, so @"D:\shoot\day1"
                        // gives "\day1".
                        return (String.IsNullOrEmpty(DisplayLabel)) ? Paths[0].Substring(Paths[0].LastIndexOf(@"\")) : DisplayLabel;
                    case NodeType.FILECOLLECTION:
                        return DisplayLabel;
                    case NodeType.FOLDERCOLLECTION:
                        return DisplayLabel;
                    case NodeType.MIXEDCOLLECTION:
                        return DisplayLabel;
                    default:
                        return String.Empty;
                }
            }
        }

        private string NotificationStatusDescription
        {
            get
            {
                // NONE maps to an empty string; ProcessTransferFinishedNotification returns before
                // reading this in that case.
                switch (StateToNotify)
                {
                    case NodeNotifyingState.COMPLETED:
                        return "Completed";
                    case NodeNotifyingState.WARNINGS:
                        return "Warnings";
                    case NodeNotifyingState.FAILED:
                        return "Failed";
                    default:
                        return String.Empty;
                }
            }
        }

        public SourceType SourceType
        {
            get
            {
                switch (NodeType)
                {
                    case NodeType.DISK:
                        // The checks run in this order, so a removable drive reports REMOVABLE
                        // even if it is the Windows drive, and a network drive reports NETWORK
                        // only when it is neither.
                        if (Drive.StorageType == DriveType.Removable) return SourceType.REMOVABLE;
                        if (Drive.IsWindowsDrive) return SourceType.STARTUP;
                        if (Drive.StorageType == DriveType.Network) return SourceType.NETWORK;
                        return SourceType.INTERNAL;
                    case NodeType.FILE:
                        return SourceType.FILE;
                    case NodeType.FOLDER:
                        return SourceType.FOLDER;
                    case NodeType.FILECOLLECTION:
                        return SourceType.FILECOLLECTION;
                    case NodeType.FOLDERCOLLECTION:
                        return SourceType.FOLDERCOLLECTION;
                    case NodeType.MIXEDCOLLECTION:
                        return SourceType.MIXEDCOLLECTION;
                    default:
                        return SourceType.UNKNOWN;
                }
            }
        }
    }
}
