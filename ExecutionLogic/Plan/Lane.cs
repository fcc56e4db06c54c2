/*
 * Holds one lane of a transfer plan, either as a list of single source-to-destination routes or as
 * a list of trees that pair one source with several destinations. Whenever either list is
 * replaced, the lane raises PropertyChanged with that property's name.
 */
using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Plan;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ExecutionLogic.Plan
{
    public class Lane : ILane, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters here pass nameof explicitly, so the CallerMemberName default is not relied on.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IReadOnlyList<Tuple<SourceNode, DestinationNode>> m_Routes;
        public IReadOnlyList<Tuple<SourceNode, DestinationNode>> Routes
        {
            get => m_Routes;
            set
            {
                m_Routes = value;
                NotifyPropertyChanged(nameof(Routes));
            }
        }

        private IReadOnlyList<Tuple<SourceNode, DestinationNode[]>> m_Trees;

        public IReadOnlyList<Tuple<SourceNode, DestinationNode[]>> Trees
        {
            get => m_Trees;
            set
            {
                m_Trees = value;
                NotifyPropertyChanged(nameof(Trees));
            }
        }

        /// <summary>
        /// Only Routes is set, and Trees stays null. Code that walks Trees, as Plan does, needs a
        /// lane built with the tree constructor.
        /// </summary>
        public Lane(List<Tuple<SourceNode, DestinationNode>> routes)
        {
            Routes = routes;
        }

        /// <summary>
        /// Only Trees is set here, and Routes stays null.
        /// </summary>
        public Lane(List<Tuple<SourceNode, DestinationNode[]>> trees)
        {
            Trees = trees;
        }
    }
}
