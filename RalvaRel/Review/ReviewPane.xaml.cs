using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Review;
using IBusinessLogic.Entities.WorkFlow;
using Localization;

namespace RalvaRel.Review
{
    /// <summary>
    /// The source review: the fields of the review of the source that waits for it (Node), or, with
    /// no source waiting, those of the selected preset, which the next sources take with it. Once
    /// the fields that must be filled are, the Transfer button starts the source.
    /// </summary>
    public partial class ReviewPane : UserControl
    {
        private Node m_Node;

        public ReviewPane()
        {
            InitializeComponent();
            NoFieldsText.Text = Hedge.SourceReviewNoPreset;
        }

        /// <summary>
        /// The source whose review is shown; null for the selected preset's.
        /// </summary>
        public Node Node
        {
            get => m_Node;
            set
            {
                if (value != m_Node)
                {
                    m_Node = value;
                    SetWorkFlow();
                }
            }
        }

        /// <summary>
        /// Whether the selected preset asks for a source review: it has review fields to show, or
        /// its review is to be shown always.
        /// </summary>
        public bool SelectedPresetHasCustomVariablesOrSourceReview
        {
            get
            {
                ReviewCollection review = WorkFlowProvider.Instance.SelectedPreset?.SourceReview;
                return review != null && (review.AlwaysShow || (review.Fields?.Any(field => !(field is ReviewFieldHidden)) ?? false));
            }
        }

        /// <summary>
        /// Shows the review again. A source that has no workflow yet takes the selected preset's;
        /// with force (a preset was chosen) the source takes the selected preset's in place of its
        /// own, and the values entered for it are dropped.
        /// </summary>
        public void SetWorkFlow(bool force = false)
        {
            if (m_Node != null && (force || m_Node.WorkFlow == null))
            {
                m_Node.WorkFlow = WorkFlowProvider.Instance.SelectedPreset?.DeepCopy() ?? new WorkFlowCopy();
            }

            WorkFlowCopy workFlow = m_Node?.WorkFlow ?? WorkFlowProvider.Instance.SelectedPreset;
            var fields = workFlow?.SourceReview?.Fields?.Where(field => !(field is ReviewFieldHidden)).ToList();

            HeaderText.Text = m_Node == null ? workFlow?.Name : m_Node.DisplayLabel + (string.IsNullOrEmpty(workFlow?.Name) ? string.Empty : " - " + workFlow.Name);
            ReviewFieldsControl.ItemsSource = fields;
            NoFieldsText.Visibility = fields == null || fields.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
