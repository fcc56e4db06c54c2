/*
 * Drives a step-through review of media clips for the Node set as DataContext. When the context is
 * set, the media engine indexes the node's paths, each found clip gets a slot with no review yet,
 * and stills are extracted into one shared collection that is shown per clip as it fills. Moving
 * between clips through ClipIndex first stores a deep copy of the workflow's review template for
 * the clip being left, then binds either the template or that clip's saved copy to the field list.
 * Leaving the last clip saves each clip's values to the workflow and transfers; cancelling hands
 * the node to the unused set instead.
 */
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Review;
using LongPath;
using MediaEngine;
using MediaEngine.API;
using MediaEngine.Interfaces;
using MediaEngine.MediaProcessing;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Utilities.ExtendedClasses;
using BrateNix;
using Resources.Types;

namespace RalvaRel.Review
{
    /// <summary>
    /// Interaktionslogik für ClipReview.xaml
    /// </summary>
    public partial class ClipReview : UserControl, INotifyPropertyChanged
    {
        #region Member
        private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps each indexed clip to its saved review; a null value means the clip has not been
        /// left yet and the shared workflow template is shown for it. Clips are addressed by
        /// position through ElementAt, so ClipIndex counts in this dictionary's enumeration order.
        /// The field stays null until indexing finishes, which the ClipIndex setter checks.
        /// </summary>
        private Dictionary<IClip, ReviewCollection> m_ClipReviews;
        /// <summary>
        /// Filled by the media engine with NumberOfStills entries per clip, laid out back to back:
        /// with 3 stills per clip, clip 2 uses entries 6, 7 and 8.
        /// </summary>
        private AsyncObservableCollection<IThumbnail> m_Stills = new AsyncObservableCollection<IThumbnail>();
        /// <summary>
        /// Cancelled by the Cancel button; IndexAndProcessMedia checks it after indexing returns
        /// and drops the result if it is set.
        /// </summary>
        private CancellationTokenSource m_IndexingTokenSource = new CancellationTokenSource();
        private IExtractStillsSettings m_ExtractStillsSettings = new ExtractStillsSettings
        {
            Resolution = SettingProvider.Instance.GetSetting("MediaEngine").GetValue<int>("StillResolution"),
            Format = SettingProvider.Instance.GetSetting("MediaEngine").GetValue<string>("StillFormat"),
            NumberOfStills = SettingProvider.Instance.GetSetting("MediaEngine").GetValue<int>("NumberOfStills"),
            Offset = SettingProvider.Instance.GetSetting("MediaEngine").GetValue<int>("OffsetStills")
        };
        private BitmapImage[] m_ClipStills;
        private string m_ClipName;
        private int m_ClipIndex;
        private int m_ClipCount;
        #endregion

        #region Construction
        public ClipReview()
        {
            this.InitializeComponent();
            // -1 means no clip is selected and, for ClipCount, that indexing has not finished;
            // ButtonNext_Click does nothing while ClipCount is still -1.
            this.ClipIndex = -1;
            this.ClipCount = -1;
            // Indexing starts from the DataContext change, so the control shows no clips until a
            // Node is assigned.
            this.DataContextChanged += ClipReview_DataContextChanged;
            (MediaEngineProvider.Instance as INotifyPropertyChanged).PropertyChanged += MediaEngineProvider_PropertyChanged;
        }
        #endregion
        #region Handler

        private void MediaEngineProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both bound properties are computed from the provider's state, so each is
            // re-announced whenever that state changes.
            if (e.PropertyName == nameof(MediaEngineProvider.InitializationState))
            {
                this.NotifyPropertyChanged(nameof(MediaEngineStatus));
                this.NotifyPropertyChanged(nameof(EllipsisVisible));
            }
        }
        #endregion

        #region PropertyHandler
        public string MediaEngineStatus
        {
            get
            {
                // NotInitialized and Initializing share the same text; a state not listed gives an
                // empty string.
                switch (MediaEngineProvider.Instance.InitializationState)
                {                
                    case InitializationState.NotInitialized:
                    case InitializationState.Initializing:
                        return Localization.Hedge.MediaEngineStateInitializating;                    
                    case InitializationState.Initialized:
                       return Localization.Hedge.MediaEngineStateInitialized;                    
                    case InitializationState.Failed:                    
                        return Localization.Hedge.MediaEngineStateError;
                    default:
                       return string.Empty;                       
                }
            }            
        }

        public bool EllipsisVisible
        {
            get
            {
                // The ellipsis stays visible in every state except Failed or a state not listed.
                switch (MediaEngineProvider.Instance.InitializationState)
                {
                    case InitializationState.NotInitialized:
                    case InitializationState.Initializing:
                    case InitializationState.Initialized:
                        return true;
                    case InitializationState.Failed:
                    default:
                        return false;
                }
            }            
        }

        public BitmapImage[] ClipStills
        {
            get { return m_ClipStills; }
            set
            {
                if (value != m_ClipStills)
                {
                    m_ClipStills = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string ClipName
        {
            get { return m_ClipName; }
            set
            {
                if (value != m_ClipName)
                {
                    m_ClipName = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public int ClipIndex
        {
            get { return m_ClipIndex; }
            set
            {
                if (value != m_ClipIndex)
                {
                    // m_ClipIndex still holds the old index here, so the clip being left gets its
                    // snapshot before the switch; moving this below the assignment would store the
                    // copy under the new clip.
                    AcceptClipReviewValuesForCurrentClip(m_ClipIndex);
                    m_ClipIndex = value;
                    this.NotifyPropertyChanged();

                    // Before indexing finishes m_ClipReviews is null, so setting the index (as the
                    // constructor does with -1) only updates the value.
                    if (m_ClipReviews != null)
                    {
                        ShowStills(value);

                        if (this.DataContext is Node)
                            LoadClipReviewFields(value, (this.DataContext as Node).WorkFlow.ClipReview);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the clip name, then shows the clip's stills only when the first entry of its block
        /// in m_Stills is already a Thumbnail, otherwise ClipStills is cleared; with an empty
        /// m_Stills the previous ClipStills is left as it is.
        /// </summary>
        private void ShowStills(int index)
        {
            ClipName = m_ClipReviews.ElementAt(index).Key.ClipName;

            if (m_Stills != null && m_Stills.Count > 0)
            {
                var thumbnail = m_Stills[index * m_ExtractStillsSettings.NumberOfStills];

                // The range values are ignored; the position i selects the NumberOfStills
                // consecutive entries starting at the clip's block.
                if (thumbnail != null && thumbnail is Thumbnail)
                    this.ClipStills = LoadStills((Enumerable.Range(index * m_ExtractStillsSettings.NumberOfStills, m_ExtractStillsSettings.NumberOfStills)
                        .Select((thn, i) => m_Stills[index * m_ExtractStillsSettings.NumberOfStills + i])).ToArray());
                else
                    ClipStills = null;
            }
        }

        /// <summary>
        /// Missing or non-Thumbnail entries leave a null slot at the same position; any exception,
        /// such as a file that cannot be opened, is logged and null is returned for the whole set.
        /// </summary>
        private BitmapImage[] LoadStills(IThumbnail[] thumbnails)
        {          
            try
            {
                BitmapImage[] bitmaps = new BitmapImage[thumbnails.Length];

                for (int i = 0; i < thumbnails.Length; i++)
                {
                    if (thumbnails[i] != null && thumbnails[i] is Thumbnail)
                    {
                        var bitmapImage = new BitmapImage();
                        bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;

                        using (System.IO.FileStream stream = new System.IO.FileStream(new Uri((thumbnails[i] as Thumbnail).uri).LocalPath, System.IO.FileMode.Open))
                        {
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = stream;
                            // OnLoad makes EndInit read the whole image, so the stream can be
                            // disposed right after.
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.EndInit();
                        }

                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that created it.
                        bitmapImage.Freeze();
                        bitmaps[i] = bitmapImage;
                    }
                }

                return bitmaps;
            }
            catch (Exception e)
            {
                m_Logger.Error("Exception occured in LoadStills. Message: " + e.Message);
                return null;
            }
        }

        public int ClipCount
        {
            get { return m_ClipCount; }
            set
            {
                if (value != m_ClipCount)
                {
                    m_ClipCount = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        #endregion

        #region Method
        private void ClipReview_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is Node)
            {
                var node = this.DataContext as Node;

                IndexAndProcessMedia(node);
            }
        }

        /// <summary>
        /// Exceptions from this async void method do not return to the caller. The node's Paths are
        /// indexed, or the drive name when Paths is null, with the workflow's blacklist and filter
        /// rules.
        /// </summary>
        private async void IndexAndProcessMedia(Node node)
        {
            string[] paths = node.Paths ?? new string[] { node.Drive.Name };
            var clips = await MediaEngineProvider.Instance.IndexMedia(paths, node.WorkFlow.BlackListFilter, node.WorkFlow.FilterRules, m_IndexingTokenSource.Token);

            // If cancelled, don't do anything.
            if (!m_IndexingTokenSource.IsCancellationRequested)
            {

                // Every clip starts with a null review; ToDictionary throws if two clips compare
                // equal.
                m_ClipReviews = clips.ToDictionary(clip => clip, clip => (ReviewCollection)null);
                // ClipCount is set before ClipIndex so the navigation bounds hold once the first
                // clip is selected; with zero clips ClipIndex stays -1 and the next Next finishes
                // at once.
                ClipCount = m_ClipReviews.Count;

                if (ClipCount > 0)
                {
                    // The old index is -1 here, so no snapshot is taken, and ShowStills finds
                    // m_Stills still empty and only sets the name.
                    ClipIndex = 0;
                    ClipName = m_ClipReviews.ElementAt(ClipIndex).Key.ClipName;

                    // Subscribing before extraction starts means no filled block for the clip on
                    // screen is missed.
                    m_Stills.CollectionChanged += Stills_CollectionChanged;
                    // Stills are requested for all clips at once, keyed by identifier, and written
                    // into the shared m_Stills collection.
                    MediaEngineProvider.Instance.ExtractStills(m_ExtractStillsSettings,
                        m_ClipReviews.Keys.ToDictionary(clip => clip.Identifier, clip => clip.PathToProcess),
                        m_Stills);
                }
            }
        }
        
        /// <summary>
        /// For a clip not left before, fields with Current persistence are reset on the template
        /// while other fields keep the previous clip's values; Tag true marks that the template is
        /// bound, false that a saved copy is.
        /// </summary>
        private void LoadClipReviewFields(int index, ReviewCollection clipReview)
        {     
            if (m_ClipReviews.ElementAt(index).Value == null)
            {
                clipReview.Fields.Where(field => field.Persistent == PersistenceType.Current).ToList().ForEach(crf => crf.ResetValue());
                // Clearing ItemsSource first forces the item controls to be regenerated even when
                // the same collection instance is assigned again.
                ReviewFieldsControl.ItemsSource = null;
                ReviewFieldsControl.ItemsSource = clipReview.Fields;
                ReviewFieldsControl.Tag = true;

                if (index == 0)
                {
                    // After the first clip loads, every template field is switched to Current,
                    // which the reset filter above then matches for later unvisited clips.
                    clipReview.Fields.ForEach(field => field.Persistent = PersistenceType.Current);
                }
            }
            else
            {
                ReviewFieldsControl.ItemsSource = null;
                ReviewFieldsControl.ItemsSource = m_ClipReviews.ElementAt(index).Value.Fields;
                ReviewFieldsControl.Tag = false;
            }


            // Invoking at Render priority lets queued work of that priority or higher run first,
            // so the regenerated fields can be in the visual tree that FocusFirstReviewField
            // walks.
            this.Dispatcher.Invoke(() =>
            {
                ReviewHelper.FocusFirstReviewField(ReviewFieldsControl);
            }, DispatcherPriority.Render);

            FieldsScrollViewer.ScrollToVerticalOffset(0);
        }

        /// <summary>
        /// Unlike loading, clearing resets every field regardless of persistence; when the clip has
        /// a saved copy, the template is reset too, so the next unvisited clip also starts empty.
        /// </summary>
        private void ClearClipReviewFields(int index, ReviewCollection clipReview)
        {
            if (m_ClipReviews.ElementAt(index).Value == null)
            {
                clipReview.Fields.ForEach(crf => crf.ResetValue());
                ReviewFieldsControl.ItemsSource = null;
                ReviewFieldsControl.ItemsSource = clipReview.Fields;
                ReviewFieldsControl.Tag = true;
            }
            else
            {
                clipReview.Fields.ForEach(crf => crf.ResetValue());
                m_ClipReviews.ElementAt(index).Value.Fields.ForEach(crf => crf.ResetValue());
                ReviewFieldsControl.ItemsSource = null;
                ReviewFieldsControl.ItemsSource = m_ClipReviews.ElementAt(index).Value.Fields;
                ReviewFieldsControl.Tag = false;
            }

            ReviewFieldsControl.Focus();
            FieldsScrollViewer.ScrollToVerticalOffset(0);
        }

        /// <summary>
        /// Only Replace actions carrying items are handled; each new item is read as a list of
        /// thumbnails, and the first file name yields the clip identifier.
        /// </summary>
        private void Stills_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems != null && e.NewItems.Count > 0)
            {
                // The identifier is the file name of the first new still without its "-1" suffix;
                // "abc-1.jpg" gives "abc". The match ignores case.
                string identifier = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension((e.NewItems[0] as IList<Thumbnail>)[0].uri), "-1$", "");

                var clip = m_ClipReviews.Keys.FirstOrDefault(c => c.Identifier.ToString().Equals(identifier, StringComparison.InvariantCultureIgnoreCase));
                if (clip != null)
                {
                    // Stills for other clips stay in m_Stills and are picked up by ShowStills when
                    // that clip is navigated to.
                    if (m_ClipReviews.ElementAt(ClipIndex).Key == clip)
                        ShowStills(this.ClipIndex);
                }
            }
        }

        /// <summary>
        /// Takes a snapshot only the first time a clip is left; later visits bind the saved copy
        /// directly, so edits go into it without another copy. Index -1 is skipped.
        /// </summary>
        private void AcceptClipReviewValuesForCurrentClip(int index)
        {
            if (this.DataContext is Node && index > -1)
            {
                var node = this.DataContext as Node;

                if (m_ClipReviews.ElementAt(index).Value == null)
                    m_ClipReviews[m_ClipReviews.ElementAt(index).Key] = node.WorkFlow.ClipReview.DeepCopy();
            }
        }

        /// <summary>
        /// Converts each clip's review to its dictionary form keyed by the clip's file name, which
        /// throws if two clips share one, then replaces the node's workflow with the one returned
        /// by the save. Stepping with Next from the first clip to the last leaves each earlier clip
        /// once, so each has its copy when this runs.
        /// </summary>
        private void AcceptClipReviewValues(Dictionary<IClip, ReviewCollection> clipReviews)
        {
            if (this.DataContext is Node)
            {
                var node = this.DataContext as Node;
                node.WorkFlow.ClipReviewValues = clipReviews.ToDictionary(d => d.Key.FileName, d => IBusinessLogic.Entities.Review.ReviewHelper.ReviewCollectionToDictionary(d.Value));
                node.WorkFlow = IBusinessLogic.Entities.WorkFlow.WorkFlowProvider.Instance.SaveClipReviewValues(node.WorkFlow);
            }
        }
        #endregion

        #region Event Handler

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancellation runs even without a Node, so an indexing run still in progress drops
            // its result.
            m_IndexingTokenSource?.Cancel();

            if (this.DataContext is Node)
            {
                RemoveStills();
                Node node = this.DataContext as Node;
                BusinessLogic.Engine.LANRINIAEngineProvider.Instance.ClipReviews.Remove(node);

                // Cancel ist like an excluded file
                BusinessLogic.Engine.LANRINIAEngineProvider.Instance.HandleDroppedNode(BusinessLogic.Engine.LANRINIAEngineProvider.Instance.Unused, node, new string[0], null);
            }
        }
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is Node)
            {
                var node = this.DataContext as Node;

                // Nothing is cleared while no clip is selected.
                if (ClipIndex >= 0)
                    this.ClearClipReviewFields(ClipIndex, node.WorkFlow.ClipReview);
            }
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (this.ClipIndex > 0)
                this.ClipIndex--;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // Before the last clip this advances; on the last clip, or with zero clips, it
            // finishes the review. While ClipCount is still -1 neither branch runs.
            if (this.ClipIndex < this.ClipCount - 1)
            {
                this.ClipIndex++;
            }
            else if (this.ClipCount != -1 && this.DataContext is Node)
            {
                RemoveStills();
                Node node = this.DataContext as Node;
                // The last clip is never left through the ClipIndex setter, so its snapshot is
                // taken here before all values are saved.
                AcceptClipReviewValuesForCurrentClip(ClipIndex);
                AcceptClipReviewValues(m_ClipReviews);
                BusinessLogic.Engine.LANRINIAEngineProvider.Instance.ClipReviews.Remove(node);                
                BusinessLogic.Engine.LANRINIAEngineProvider.Instance.Transfer(null);
            }
        }

        /// <summary>
        /// Handled in the preview phase so Enter, Escape and Ctrl+arrows reach this control before
        /// a focused field uses them, and marking them handled keeps the field from seeing them;
        /// Enter and Ctrl+Right both act as Next.
        /// </summary>
        private void ClipReview_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                ButtonNext_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                ButtonCancel_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
            else if (e.Key == Key.Left && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ButtonPrevious_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
            else if (e.Key == Key.Right && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ButtonNext_Click(this, new RoutedEventArgs());
                e.Handled = true;
            }
        }

        private void RemoveStills()
        {
            // The three still image controls are cleared directly, and the engine is told to
            // discard its extracted stills.
            this.imgClipStill1.Source = imgClipStill2.Source = imgClipStill3.Source = null;
            MediaEngineProvider.Instance.RemoveStills();
        }
        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
