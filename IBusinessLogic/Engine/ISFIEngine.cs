using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.TransferStartFailureInformation;
using Resources.Types;
using Utilities.ExtendedClasses;
using EngineState = Resources.Types.EngineState;

namespace IBusinessLogic.Engine
{
    /// <summary>
    /// Engine surface the UI binds to; property change notifications let bound counts, collections
    /// and state refresh.
    /// </summary>
    public interface ISFIEngine : INotifyPropertyChanged
    {
        event UserAlertEventHandler UserAlertEvent;

        DateTime Creation { get; }

        #region Node

        int NewTransfersCount { get; }

        int TransfersInInstanceCount { get; }

        /// <summary>
        /// Gets the unused nodes.
        /// </summary>
        /// <value>The unused nodes.</value>
        AsyncObservableCollection<Node> Unused { get; }

        /// <summary>
        /// Gets the source nodes.
        /// </summary>
        /// <value>The source nodes.</value>
        AsyncObservableCollection<Node> Sources { get; }

        /// <summary>
        /// Gets the destination nodes.
        /// </summary>
        /// <value>The destination nodes.</value>
        AsyncObservableCollection<Node> Destinations { get; }

        /// <summary>
        /// Gets the transfer review nodes.
        /// </summary>
        /// <value>The transfer review nodes.</value>
        AsyncObservableCollection<Node> TransferReviews { get; }

        /// <summary>
        /// Gets the clip review nodes.
        /// </summary>
        /// <value>The clip review nodes.</value>
        AsyncObservableCollection<Node> ClipReviews { get; }

        /// <value><c>true</c> if transfer possible; otherwise, <c>false</c>.</value>
        bool TransferPossible { get; }

        #endregion

        #region Transfers

        AsyncObservableCollection<ITransfer> Transfers { get; }

        /// <summary>
        /// Looks up the source node by its identifier; an identifier with no match is not covered
        /// by this contract.
        /// </summary>
        bool TransfersInProgressOrWaitingForSourceNode(Guid Identifier);

        #endregion

        #region Task

        /// <summary>
        /// Returns a Task so callers can await the cancellation of every job before continuing.
        /// </summary>
        Task CancelAllJobs();

        #endregion

        #region Drives



        /// <summary>
        /// Adds or places the dropped node in the given list and returns it; label is optional.
        /// </summary>
        Node HandleDroppedNode(AsyncObservableCollection<Node> nodeList,
            Node droppedNode, string[] stringlist, string label = null);

        /// <summary>
        /// Checked before a drop so the UI can refuse it, with the same arguments HandleDroppedNode
        /// later receives.
        /// </summary>
        bool IsDropAllowed(AsyncObservableCollection<Node> nodeList, Node draggedNode,
            string[] stringlist);

        /// <summary>
        /// clearDrives chooses between rebuilding from an empty drive list and loading over the
        /// current one.
        /// </summary>
        void LoadDrives(bool clearDrives);

        bool DrivesLoaded { get; }

        #endregion

        void Transfer(List<Guid> startList = null);

        void CancelNewTransfers();

        bool HasNewDrives { get; }

        #region Reset

        void ResetNodes(string type = null);

        #endregion

        /// <summary>
        /// Returns the details of why transfers cannot start, rather than a plain flag.
        /// </summary>
        CanNotStartTransferInformation ValidateTransferPossible();

        /// <summary>
        /// The three flags are independent, so any combination of drive groups can be ejected.
        /// </summary>
        void EjectDisks(bool ejectSources, bool ejectDestinations, bool ejectConnectedDisks);

        void EmptyProjectFolders();

        int FirstNewTransferIndex { get; }

        int FirstActiveTransferIndex { get; }

        EngineState EngineState { get; }

        void ResetSourcesAddedDate();

        /// <summary>
        /// Keeps the disk in the setting HideDisks and takes its nodes out of every list.
        /// </summary>
        void HideDisk(Drive drive);
    }
}
