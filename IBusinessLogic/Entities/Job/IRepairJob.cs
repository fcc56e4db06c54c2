/*
 * Repair job contract: it lists candidate sources, each paired with a string, reports progress,
 * and chooses its source from the drives currently connected.
 */
using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Nodes;

namespace IBusinessLogic.Entities.Job
{
    public interface IRepairJob : IJob
    {
        List<Tuple<SourceNode, string>> PossibleSources { get; }

        DestinationNode DestinationNode { get; }

        int RepairProgress { get; }

        void DetermineSourceToRepairFrom(List<Drive> connectedDrives);
    }
}
