/*
 * Drives a preset picker and a review panel for transfers. A combo box lists each workflow preset
 * by name, followed by two action entries: a review toggle and an edit entry that opens the
 * "Organize" settings dialog. Changes to the workflow provider, its preset collection and the
 * engine's pending transfer reviews all lead into PopulatePresetOptions, ReviewPane.SetWorkFlow
 * and DetermineReviewVisible. Together these keep the list, its selection and ReviewVisible in
 * step. The list is built only while the provider reports that presets are in use.
 */
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.WorkFlow;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrateNix;
using BusinessLogic.Engine;
using Utilities.Comparers;
using Localization;
using System.Windows.Documents;
using RalvaRel.Review;
using RalvaRel.UiUtils;
using log4net;
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;
using BusinessLogic;

namespace RalvaRel
{
    public partial class TransportPane : UserControl, INotifyPropertyChanged
	{
		private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// This delegate is used to shows a settingdialog.
		/// </summary>
		public System.Action<string> ShowSettingDialogDelegate;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public TransportPane()
        {
			// InitializeComponent must run first, because PopulatePresetOptions and the handlers
			// use the PresetSelection and ReviewPane elements it creates.
			InitializeComponent();

            WorkFlowProvider.Instance.Presets.CollectionChanged += Presets_CollectionChanged;
            WorkFlowProvider.Instance.PropertyChanged += WorkFlowProvider_PropertyChanged;
			LANRINIAEngineProvider.Instance.TransferReviews.CollectionChanged += TransferReviews_CollectionChanged;

			// The presets were loaded before the pane was built: show them as after a preset change.
			PopulatePresetOptions();
			ReviewPane.SetWorkFlow();
			DetermineReviewVisible();
        }

		private void TransferReviews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Shows the first pending transfer review, or null once the collection is empty.
			// Visibility is then recomputed because it reads from ReviewPane.
			ReviewPane.Node = LANRINIAEngineProvider.Instance.TransferReviews.FirstOrDefault();
			DetermineReviewVisible();
		}

		private void WorkFlowProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Property names not listed here are ignored. A preset switch or an organize change
			// rebuilds the list and reloads the review workflow, and OrganizeValuesAreDefault and
			// PresetsEnabled also recompute visibility.
			switch (e.PropertyName)
			{
				case nameof(WorkFlowProvider.SelectedPreset):
					PopulatePresetOptions();
					ReviewPane.SetWorkFlow();
					break;

				case nameof(WorkFlowProvider.OrganizeValuesAreDefault):
					PopulatePresetOptions();
					ReviewPane.SetWorkFlow();
					DetermineReviewVisible();
					break;

				case nameof(WorkFlowProvider.PresetsEnabled):
					ReviewPane.SetWorkFlow();
					DetermineReviewVisible();
					break;

				case nameof(WorkFlowProvider.ReviewVisible):
					DetermineReviewVisible();
					break;
			}
		}

		/// <summary>
		/// This is raised together with PresetOptions. A null list passes null to GetRequiredWidth.
		/// </summary>
		public double RequiredPresetSelectionwidth => (PresetOptions?.Select(cbi => cbi.Content.ToString())).GetRequiredWidth(new FontFamily("Segoe UI"), 12, 30);

		public List<ComboBoxItem> PresetOptions
        {
            get => m_PresetOptions;
            set
            {
                // Skips the rebuild when the new list matches the old one item by item on Content
                // (compared with object ==). In that case ItemsSource is not reset and the current
                // selection is kept.
                if (value != null
                    &&
                    m_PresetOptions != null && value.SequenceEqual(m_PresetOptions, new InlineEqualityComparer<ComboBoxItem>((cbi1, cbi2) => cbi1.Content == cbi2.Content)))
                {
                    return;
                }

                m_PresetOptions = value;
                PresetSelection.ItemsSource = PresetOptions;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(RequiredPresetSelectionwidth));
			}
        }
		private List<ComboBoxItem> m_PresetOptions;

		public bool ReviewVisible
		{
			get => m_ReviewVisible;
			set
			{
				if (value != m_ReviewVisible)
				{
					m_ReviewVisible = value;
					// Passing true lets SetSelectedPreset restore the selection without raising
					// SelectionChanged, which would otherwise re-enter the selection handler. The
					// rebuilt review entry's Tag takes the value just stored.
					PopulatePresetOptions(true);
					NotifyPropertyChanged();
				}
			}
		}
		private bool m_ReviewVisible = false;

		private void Presets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => PopulatePresetOptions();

		private void PopulatePresetOptions(bool reviewVisibleChanged = false)
		{
			if (WorkFlowProvider.Instance.PresetsUsed)
			{
				var comboBoxItems = new List<ComboBoxItem>();
				// Order matters: presets come first, then the review entry at Count-2 and the edit
				// entry at Count-1, the positions PresetSelection_SelectionChanged tests. With
				// three presets, indexes 0 to 2 are presets, 3 is review and 4 is edit.
				comboBoxItems.AddRange(WorkFlowProvider.Instance.Presets.Select(wfc => new ComboBoxItem { Content = wfc.Name }));
				comboBoxItems.Add(new ComboBoxItem
				{
					Content = Hedge.TransportPaneReviewPreset,
					Tag = ReviewVisible,
					BorderThickness = new Thickness(0, 1, 0, 1)
				});
				comboBoxItems.Add(new ComboBoxItem { Content = Hedge.TransportPaneEditPreset });
				PresetOptions = comboBoxItems;
				SetSelectedPreset(reviewVisibleChanged);
			}
		}

		private void SetSelectedPreset(bool suppressSelectionChanged = false)
		{
			var selectedPreset = WorkFlowProvider.Instance.SelectedPreset?.Name;
			// When the provider's preset name is not in the list, or no preset is selected, index
			// 0 is selected instead. With no presets, index 0 is the review entry.
			if (PresetOptions.Any(cbi => cbi.Content.ToString() == selectedPreset))
			{
				if ((PresetSelection.SelectedItem as ComboBoxItem)?.Content?.ToString() != selectedPreset)
				{
					if (suppressSelectionChanged)
					{
						// Detaching the handler keeps this programmatic selection from being
						// treated as a user choice.
						PresetSelection.SelectionChanged -= PresetSelection_SelectionChanged;
					}
					PresetSelection.SelectedItem = PresetOptions.FirstOrDefault(cbi => cbi.Content.ToString() == selectedPreset);
					if (suppressSelectionChanged)
					{
						PresetSelection.SelectionChanged += PresetSelection_SelectionChanged;
					}
				}
			}
			else
			{
				PresetSelection.SelectedIndex = 0;
			}
		}

		private void PresetSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (PresetSelection.Items.Count > 0)
			{
				// Action entries do not stay selected. After the dialog or the toggle,
				// SetSelectedPreset(true) moves the selection back to the current preset.
				if (PresetSelection.SelectedIndex == PresetSelection.Items.Count - 1)
				{
					ShowSettingDialogDelegate?.Invoke("Organize");
					SetSelectedPreset(true);
				}
				else if (PresetSelection.SelectedIndex == PresetSelection.Items.Count - 2)
				{
					DetermineReviewVisible(!ReviewVisible);
					SetSelectedPreset(true);
				}
				else if (PresetSelection.SelectedItem != null)
				{
					// An ordinary preset is passed to the provider by name. The review pane then
					// reloads and visibility is recomputed for the new preset.
					WorkFlowProvider.Instance.SelectPreset((PresetSelection.SelectedItem as ComboBoxItem).Content.ToString());
					ReviewPane.SetWorkFlow(true);
					DetermineReviewVisible();
				}
			}
		}

		private void CancelAddTransfers_Click(object sender, RoutedEventArgs e)
		{
			// The review node is cleared before the engine cancels the new transfers.
			ReviewPane.Node = null;
			LANRINIAEngineProvider.Instance.CancelNewTransfers();
			DetermineReviewVisible();
		}

		/// <summary>
		/// If a <paramref name="forcedValue"/> is supplied the ReviewVisible property is forcef
		/// to this values finally. If not the ReviewVisible property is set depending on the
		/// settings.
		/// </summary>
		/// <param name="forcedValue"></param>
		private void DetermineReviewVisible(bool? forcedValue = null)
		{
			// A forced value is also written back to the provider, so the provider holds the same
			// flag as this pane.
			if (forcedValue != null)
			{
				ReviewVisible = (bool)forcedValue;
				WorkFlowProvider.Instance.ReviewVisible = ReviewVisible;
			}
			else
			{
				// With presets in use, review shows only if presets are enabled and either the
				// session setting asks for it or the selected preset has custom variables or
				// source review. Without presets, the provider's ReviewVisible flag replaces both
				// the enabled check and the session setting.
				ReviewVisible = WorkFlowProvider.Instance.PresetsUsed
							? WorkFlowProvider.Instance.PresetsEnabled
							&& (SettingProvider.Instance.GetSetting("SessionVariable").GetValue<bool>("ReviewVisible")
								|| (ReviewPane.SelectedPresetHasCustomVariablesOrSourceReview))
							: (WorkFlowProvider.Instance.ReviewVisible
								|| (ReviewPane.SelectedPresetHasCustomVariablesOrSourceReview));
			}

			// The review entry's Tag mirrors ReviewVisible. It is set here because PresetOptions
			// may have kept an older, equal list whose entry was built with the previous value,
			// and First finds the entry since PopulatePresetOptions always appends it.
			if (PresetOptions != null && PresetOptions.Count > 0)
			{
				PresetOptions.First(cbi => cbi.Content.ToString() == Hedge.TransportPaneReviewPreset).Tag = ReviewVisible;
			}
		}

		private void NoPresetShowHideReview_Click(object sender, RoutedEventArgs e)
		{
			// Used when presets are not in use: flips the current state and stores it in the
			// provider.
			DetermineReviewVisible(!ReviewVisible);
		}
	}
}
