using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Nodes;

namespace IBusinessLogic.Entities.Plan
{
    /// <summary>
    /// This interfaces defines a lane, being a data structure indicating what nodes need to end up
    /// where eventually
    /// </summary>
    public interface ILane : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each tree pairs one source with every destination it must be copied to.
        /// </summary>
        IReadOnlyList<Tuple<SourceNode, DestinationNode[]>> Trees { get; }
    }
}
