/*
 * Models one drive-backed item in a copy workflow: a whole disk, a file, a folder or a mixed
 * selection, placed in the sources, destinations or unused list. Assigning Paths or Location
 * reclassifies the node, recomputes its common path and auto-destination path, and starts an
 * asynchronous size count that is restarted whenever a newer request arrives mid-run. The shown
 * label is chosen by precedence from an auto label (built by the workflow's label pattern), a user
 * custom label and a standard label derived from the selection. Custom labels sync both ways with
 * the workflow source review's source-name field through PropertyChanged handlers. A stable
 * Identifier hash mixes the sorted paths with a Guid that is regenerated on every significant
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrateNix;
using Utilities.Collection;
using Utilities.FileSystem;
using LongPath;
using IBusinessLogic.Entities.WorkFlow;
using IBusinessLogic.Entities.Review;

namespace IBusinessLogic.Entities.Nodes
{
	/// <summary>
	/// Drive must be assigned before Paths, since the Paths setter reads Drive.DriveLetter and
	/// Drive.HedgeEnabled.
	/// </summary>
	public class Node : INode, INotifyPropertyChanged, IDisposable
	{
		private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Variables

		/// <summary>
		/// Replaced by each size-indexing run; cancelling it makes the run in progress discard its
		/// result and start a fresh calculation.
		/// </summary>
		private CancellationTokenSource m_CTS_SizeIndexing;

		/// <summary>
		/// Regenerated whenever paths, location or custom label change, so the Identifier hash
		/// changes with them.
		/// </summary>
		private Guid m_Identifier;

		/// <summary>
		/// True while the review's source-name field is being edited; the CustomLabel setter then
		/// keeps blank text and does not write back to the review.
		/// </summary>
		private bool m_EditingCustomLabelFromReview = false;

		private string[] m_Paths;

		private WorkFlowCopy m_WorkFlow;

		private NodeLocation m_Location;

		private long m_TotalBytesToProcess;

		private NodeType m_NodeType;

		private CustomDateTime m_LocationSet;

		private string m_CustomLabel;

		/// <summary>
		/// Set only for the duration of SetCustomLabelWithoutGeneratingNewIdentifier.
		/// </summary>
		private bool m_SetCustomLabelWithoutGeneratingNewIdentifier = false;

		private string m_AutoLabel;

		/// <summary>
		/// Guards against overlapping size counts; see CalculateTotalBytesToProcessAsync.
		/// </summary>
		private bool m_IndexingInProgress = false;

		#endregion

		#region Events

		public event EventHandler Disposed;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Detaches from the drive before raising Disposed, so no drive change reaches this node
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			#region
			Drive.PropertyChanged -= Drive_PropertyChanged;
			if (Disposed != null)
				Disposed(this, new EventArgs());
			#endregion
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Location is written to the field directly, so the Location setter's label and
		/// auto-destination side effects do not run here.
		/// </summary>
		public Node(Drive drive, NodeLocation location, string[] paths)
		{
			#region
			Drive = drive;
			m_Location = location;
	    LocationSet = new CustomDateTime();

			m_Identifier = Guid.NewGuid();
			NotYetTransferred = true;

			// For sources and destinations, a selection made only of drive roots, e.g. { "E:\" },
			// is treated as the whole disk by storing null.
			if (CollectionHelper.In(Location, new[] { NodeLocation.SOURCES, NodeLocation.DESTINATIONS }) && paths != null)
			{
				if (paths.All((path) => Path.GetPathRoot(path).Equals(path)))
					Paths = null;
				else
					Paths = paths;
			}
			else
				Paths = paths;
			Drive.PropertyChanged += Drive_PropertyChanged;
			#endregion
		}

		/// <summary>
		/// Relays every drive property change under the same name; a volume-name change also
		/// refreshes StandardLabel, and a data-size change recounts bytes for unused and
		/// destination nodes.
		/// </summary>
		private void Drive_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TotalBytesOfData")
			{
				if (CollectionHelper.In(Location, new[] { NodeLocation.UNUSED, NodeLocation.DESTINATIONS }))
				{
          CalculateTotalBytesToProcessAsync();
				}
			}
			else if (e.PropertyName == "VolumeName")
				NotifyPropertyChanged("StandardLabel");

			NotifyPropertyChanged(e.PropertyName);
		}
		#endregion

		public bool NotYetTransferred { get; set; }

		public Drive Drive { get; private set; }

		public int SelectedFileCount { get; private set; }

		public int SelectedFolderCount { get; private set; }

		public string CommonPath { get; private set; }

		public string[] Paths
		{
			get { return m_Paths; }
			set
			{
				#region
				m_Paths = value;

				// A single path equal to the drive letter once trailing backslashes are trimmed
				// also means the whole disk.
				if (m_Paths?.Length == 1 && m_Paths[0].TrimEnd('\\') == Drive.DriveLetter)
					m_Paths = null;

				// The counts are only filled by the multi-path checks; for a single file or folder
				// both stay 0.
				int fileCount = 0, folderCount = 0;
				// Order matters: the mixed check must precede the files-only and folders-only
				// checks, e.g. { "C:\a.txt", "C:\b" } becomes MIXEDCOLLECTION when both helpers
				// report a match.
				if ((m_Paths == null) || m_Paths.Length == 0)
					NodeType = NodeType.DISK;
				else if (m_Paths.Length == 1 && FileFolderHelper.ContainsFiles(m_Paths))
					NodeType = NodeType.FILE;
				else if (m_Paths.Length == 1 && FileFolderHelper.ContainsFolders(m_Paths))
					NodeType = NodeType.FOLDER;
				else if (m_Paths.Length > 1 && FileFolderHelper.ContainsFiles(m_Paths, out fileCount) && (FileFolderHelper.ContainsFolders(m_Paths, out folderCount)))
					NodeType = NodeType.MIXEDCOLLECTION;
				else if (m_Paths.Length > 1 && FileFolderHelper.ContainsFiles(m_Paths, out fileCount))
					NodeType = NodeType.FILECOLLECTION;
				else if (m_Paths.Length > 1 && FileFolderHelper.ContainsFolders(m_Paths, out folderCount))
					NodeType = NodeType.FOLDERCOLLECTION;

				SelectedFileCount = fileCount;
				SelectedFolderCount = folderCount;
				SetCommonPathFromSelectedItems();

				SetAutoDestinationPath();

                if (NodeType == NodeType.FOLDER)
                {
                    // The recent list receives the path without its root, e.g. "D:\Footage\Day1"
                    // is stored as "Footage\Day1".
                    if(m_Location == NodeLocation.SOURCES)
                        SettingProvider.Instance.AddRecentSource(Paths[0].Substring(Path.GetPathRoot(Paths[0]).Length));
                    else if(m_Location == NodeLocation.DESTINATIONS)
                        SettingProvider.Instance.AddRecentDestination(Paths[0].Substring(Path.GetPathRoot(Paths[0]).Length));
                }

                CalculateTotalBytesToProcessAsync();

				m_Identifier = Guid.NewGuid();
				NotifyPropertyChanged("StandardLabel");
				NotifyPropertyChanged("Paths");
				#endregion
			}
		}
		
		public WorkFlowCopy WorkFlow
		{
			get { return m_WorkFlow; }
			set
			{
				#region
				// Handlers move from the old workflow's review fields to the new one's before the
				// auto label is rebuilt.
				if (value != m_WorkFlow)
				{
					if(m_WorkFlow != null)
					{
						UnSubscribeSourceReviewChanges();
					}

					m_WorkFlow = value;

					if (m_WorkFlow != null)
					{
						SubscribeSourceReviewChanges();
					}

					ApplyAutoLabel();
				}
				#endregion
			}
		}

		private void SetAutoDestinationEnabled(bool enabled)
		{
			#region
			// Auto destination is on only when requested and the global "AutoDestinationEnabled"
			// setting is also true.
			Drive.HedgeEnabled.AutoDestinationEnabled = enabled && SettingProvider.Instance.GetSetting("AutoDestinationEnabled").GetValue<bool>();
			#endregion
		}

		private void SetAutoDestinationPath()
		{
			#region
			// Only destination nodes with auto destination on publish a path: the first selected
			// path without its root, or empty for a whole disk.
			if (Location == NodeLocation.DESTINATIONS)
				if (Drive.HedgeEnabled.AutoDestinationEnabled)
					if ( !(Paths == null) && Paths.Length != 0)
						Drive.HedgeEnabled.SelectedPath = Paths[0].Substring(Path.GetPathRoot(Paths[0]).Length);
					else
						Drive.HedgeEnabled.SelectedPath = string.Empty;
			#endregion
		}

		public bool SelectedItemsValid
		{
			get
			{
				#region
				// A null selection counts as invalid, not as the whole disk.
				if (Paths != null)
					return Paths.All((item) => FileFolderHelper.FileOrFolderExists(item));
				return false;
				#endregion
			}
		}

		public long FilesToCopyCount
		{
			get
			{
				#region
				return (Paths == null) ? 0 : Paths.Sum((item) => FileFolderHelper.GetItemCountFromPath(item));
				#endregion
			}
		}

		public NodeLocation Location
		{
			get { return m_Location; }
			set
			{
				#region
				if (m_Location != value)
				{
					// All three flags read the old location, so they must be computed before
					// m_Location is overwritten.
					bool automaticallySetLabelsToNull = (CollectionHelper.In(value, new[] { NodeLocation.UNUSED, NodeLocation.DESTINATIONS }) ||
																	 ((value == NodeLocation.SOURCES) && (m_Location == NodeLocation.DESTINATIONS)));
					// The auto-destination flag is touched when leaving destinations (disabled) or
					// entering them from unused or sources (enabled).
					bool autoDestinationSetEnabledCalled = ((m_Location == NodeLocation.DESTINATIONS) || (CollectionHelper.In(m_Location, new[] { NodeLocation.UNUSED, NodeLocation.SOURCES }) && (value == NodeLocation.DESTINATIONS)));
					bool enable = (CollectionHelper.In(m_Location, new[] { NodeLocation.UNUSED, NodeLocation.SOURCES }) && (value == NodeLocation.DESTINATIONS));

					m_Location = value;

                    LocationSet = new CustomDateTime();
					if (autoDestinationSetEnabledCalled)
						SetAutoDestinationEnabled(enable);

					SetAutoDestinationPath();
					
					m_Identifier = Guid.NewGuid();

					if (automaticallySetLabelsToNull)
						CustomLabel = AutoLabel = null;

                    if (NodeType == NodeType.FOLDER)
                    {
                        if(m_Location == NodeLocation.SOURCES)
                            SettingProvider.Instance.AddRecentSource(Paths[0].Substring(Path.GetPathRoot(Paths[0]).Length));
                        else if(m_Location == NodeLocation.DESTINATIONS)
                            SettingProvider.Instance.AddRecentDestination(Paths[0].Substring(Path.GetPathRoot(Paths[0]).Length));
                    }

                    CalculateTotalBytesToProcessAsync();
                }
				#endregion
			}
		}


		public void ShowInExplorer()
		{
			#region
			if (FileFolderHelper.FileOrFolderExists(CommonPath))
				FileFolderHelper.ShowFileOrFolderInExplorer(CommonPath);
			else
				System.Diagnostics.Process.Start("Explorer.exe", Drive.Name);
			#endregion
		}

		public long TotalBytesToCopy
		{
			get { return m_TotalBytesToProcess; }
			private set
			{
				#region
				m_TotalBytesToProcess = value;
				NotifyPropertyChanged("TotalBytesToCopy");
				#endregion
			}
		}

		public NodeType NodeType
		{
			get { return m_NodeType; }
			set
			{
				#region
				m_NodeType = value;
				NotifyPropertyChanged("NodeType");
				#endregion
			}
		}

		public bool AutoMoveToSource { set { NotifyPropertyChanged("AutoMoveToSource"); } }

		public CustomDateTime LocationSet
		{
			get { return m_LocationSet; }
			set
			{
				#region
				m_LocationSet = value;
				NotifyPropertyChanged("LocationSet");
				#endregion
			}
		}

		/// <summary>
		/// Precedence is auto label, then custom label, then standard label; LabelType below
		/// follows the same order.
		/// </summary>
		public string DisplayLabel
		{
			get
			{
				#region
				if (string.IsNullOrEmpty(AutoLabel))
				{
					if (string.IsNullOrEmpty(CustomLabel))
					{
						return StandardLabel;
					}
					else
					{
						return CustomLabel;
					}
				}
				else
				{
					return AutoLabel;
				}
				#endregion
			}
		}

		public LabelType LabelType
		{
			get
			{
				#region
				if (string.IsNullOrEmpty(AutoLabel))
				{
					if (string.IsNullOrEmpty(CustomLabel))
					{
						return LabelType.STANDARD;
					}
					else
					{
						return LabelType.CUSTOM;
					}
				}
				else
				{
					return LabelType.AUTO;
				}
				#endregion
			}
		}

		public string LastCustomLabel { get; private set; }

		public string CustomLabel
		{
			get { return m_CustomLabel; }
			set
			{
				#region
				// Blank input becomes null, except while the review field is being edited, so
				// in-progress text survives.
				if ((string.IsNullOrWhiteSpace(value)) && !m_EditingCustomLabelFromReview)
					value = null;

				if (value != m_CustomLabel)
				{
					if (!m_SetCustomLabelWithoutGeneratingNewIdentifier)
						m_Identifier = Guid.NewGuid();

					LastCustomLabel = m_CustomLabel;
					m_CustomLabel = value;

					// Changes that came from the review are not written back, avoiding a loop
					// between the two handlers.
					if (!m_EditingCustomLabelFromReview)
						UpdateSourceReviewFieldSourceName();
					
					NotifyPropertyChanged("CustomLabel");
					NotifyPropertyChanged("LabelType");

					m_EditingCustomLabelFromReview = false;
				}
				#endregion
			}
		}

		public void SetCustomLabelWithoutGeneratingNewIdentifier(string customLabel)
		{
			#region
			m_SetCustomLabelWithoutGeneratingNewIdentifier = true;
			CustomLabel = customLabel;
			m_SetCustomLabelWithoutGeneratingNewIdentifier = false;
			#endregion
		}

		public string AutoLabel
		{
			get { return m_AutoLabel; }
			set
			{
				#region
				if (string.IsNullOrWhiteSpace(value))
					value = null;

				if (value != m_AutoLabel)
				{
					m_AutoLabel = value;
					NotifyPropertyChanged("AutoLabel");
					NotifyPropertyChanged("LabelType");
				}
				#endregion
			}
		}

		public string StandardLabel
		{
			get
			{
				#region
				// Destinations are always labelled by volume name, whatever the selection is.
				if (Location == NodeLocation.DESTINATIONS)
					return Drive.VolumeName;

				switch (NodeType)
				{
					case NodeType.DISK:
						return Drive.VolumeName;
					case NodeType.FOLDER:
						return Path.GetFileName(Paths[0]);
					case NodeType.FILE:
						return Path.GetFileName(Paths[0]);
					case NodeType.FOLDERCOLLECTION:
						// Collections get a counted label, e.g. 3 folders gives "3 folders" and 1
						// file plus 2 folders gives "1 file & 2 folders".
						return string.Format("{0} folder{1}", SelectedFolderCount, ((SelectedFolderCount == 1) ? "" : "s"));
					case NodeType.FILECOLLECTION:
						return string.Format("{0} file{1}", SelectedFileCount, ((SelectedFileCount == 1) ? "" : "s"));
					case NodeType.MIXEDCOLLECTION:
						return string.Format("{0} file{1} & {2} folder{3}", SelectedFileCount, ((SelectedFileCount == 1) ? "" : "s"), SelectedFolderCount, ((SelectedFolderCount == 1) ? "" : "s"));
					default:
						return string.Empty;
				}
				#endregion
			}
		}

		/// <summary>
		/// The value written into the review's source-name field; files and collections without an
		/// auto or custom label yield an empty string.
		/// </summary>
		public string CalculatedSourceLabel
		{
			get
			{
				#region
				if (!string.IsNullOrEmpty(AutoLabel))
				{
					return AutoLabel;
				}
				else if (!string.IsNullOrEmpty(CustomLabel))
				{
					return CustomLabel;
				}
				else
				{
					switch (NodeType)
					{
						case NodeType.DISK:
							return Drive.VolumeName;
						case NodeType.FOLDER:
							return Path.GetFileName(Paths[0]);
						case NodeType.FILE:
						case NodeType.FILECOLLECTION:
						case NodeType.MIXEDCOLLECTION:
						default:
							return string.Empty;
					}
				}
				#endregion
			}
		}

		public string AutoLabelSourceName
		{
			get
			{
				#region
				// A source-name field whose value is null or still equals the variable token
				// itself is ignored, so the name falls back to the path or volume name.
				var sourceNameField = WorkFlow?.SourceReview?.Fields?.FirstOrDefault((field) => ((field.Variable == BrateNix.SettingProvider.Instance.VAR_SOURCENAME) && ((field as ReviewFieldString).Value != null) && ((field as ReviewFieldString).Value != BrateNix.SettingProvider.Instance.VAR_SOURCENAME)));
				if (sourceNameField != null)
				{
					return sourceNameField.ValueToString();
				}
				else
				{
					switch (NodeType)
					{
						case NodeType.FILE:
						case NodeType.FOLDER:
							return Path.GetFileName(Paths[0]);
						case NodeType.DISK:
						case NodeType.MIXEDCOLLECTION:
						default:
							return Drive.VolumeName;
					}
				}
				#endregion
			}
		}

		#region LabelMethods

		/// <summary>
		/// With no workflow the current AutoLabel is left untouched; with one, it is rebuilt from
		/// the location timestamp and either the review source name or the calculated source label.
		/// </summary>
		private void ApplyAutoLabel()
		{
			#region
			if (WorkFlow != null)
			{
				if (WorkFlow.LabelPatternIsUsed)
					AutoLabel = WorkFlow.GetLabelPattern(LocationSet, WorkFlow.SourceNameUsedInLabelPattern() ? AutoLabelSourceName : CalculatedSourceLabel);
				else
					AutoLabel = null;
			}
			#endregion
		}
		#endregion

		#region Size Indexing

		/// <summary>
		/// Reentrant by design: a call during a running count only cancels it, and the cancelled
		/// run calls back here to start a fresh count with the current state.
		/// </summary>
		private async Task CalculateTotalBytesToProcessAsync()
		{
			#region
			if (m_IndexingInProgress && (m_CTS_SizeIndexing != null))
			{
				m_CTS_SizeIndexing.Cancel();
				return;
			}

			switch (Location)
			{
				case NodeLocation.SOURCES:
					switch (NodeType)
					{
						case NodeType.DISK:
							await IndexDisk();
							break;
						case NodeType.FOLDER:
						case NodeType.FILE:
						case NodeType.FILECOLLECTION:
						case NodeType.FOLDERCOLLECTION:
						case NodeType.MIXEDCOLLECTION:
							await IndexCollection(Paths);
							break;
						default:
							TotalBytesToCopy = 0;
							break;
					}
					break;
				case NodeLocation.UNUSED:
				case NodeLocation.DESTINATIONS:
					// Unused and destination nodes report the drive's used bytes minus the recycle
					// bin, without walking any folders.
					TotalBytesToCopy = Drive.BytesInUse - Drive.SizeOfRecycleBin;
					break;
				default:
					TotalBytesToCopy = 0;
					break;
			}
			#endregion
		}

		private async Task IndexDisk()
		{
			#region
			// Only network drives are walked; other drives use their reported usage figures.
			if (Drive.StorageType != System.IO.DriveType.Network)
			{
				TotalBytesToCopy = Drive.BytesInUse - Drive.SizeOfRecycleBin;
				return;
			}
			// -1 marks a count in progress.
			TotalBytesToCopy = -1;
			m_IndexingInProgress = true;
			m_CTS_SizeIndexing = new CancellationTokenSource();
			// With ConfigureAwait(false) the following steps, including the PropertyChanged raised
			// by TotalBytesToCopy, may run on a thread-pool thread.
			long indexedSize = await Task.Run(() => FileFolderHelper.IndexFolderSize(Drive.Name, 0, m_CTS_SizeIndexing.Token)).ConfigureAwait(false);
			m_IndexingInProgress = false;

			if (!m_CTS_SizeIndexing.IsCancellationRequested)
			{
				TotalBytesToCopy = indexedSize;
			}
			else
			{
				this.CalculateTotalBytesToProcessAsync();
			}
			#endregion
		}

		private async Task IndexCollection(string[] paths)
		{
			#region
			TotalBytesToCopy = -1;
			m_IndexingInProgress = true;

			long accumulatedBytesSize = 0;
			// A single token covers all paths, so one cancel stops the rest of the loop's folder
			// walks.
			m_CTS_SizeIndexing = new CancellationTokenSource();
			foreach (string path in paths)
				try
				{
				if (FileFolderHelper.IsFile(path))
					accumulatedBytesSize += new FileInfo(path).Length;
				else if (FileFolderHelper.IsFolder(path) && Directory.Exists(new DirectoryInfo(path).FullName))
				{
					accumulatedBytesSize += await Task.Run(() => FileFolderHelper.IndexFolderSize(path, 0, m_CTS_SizeIndexing.Token)).ConfigureAwait(false);
				}
				}
				catch (Exception ex)
				{
					// An item that disappears or cannot be read is skipped like any other path.
					m_Logger.Error("Size indexing failed for " + path, ex);
				}

			m_IndexingInProgress = false;

			// A cancelled run discards its partial sum and starts a new count.
			if (!m_CTS_SizeIndexing.IsCancellationRequested)
			{
				TotalBytesToCopy = accumulatedBytesSize;
			}
			else
			{
				this.CalculateTotalBytesToProcessAsync();
			}
			#endregion
		}

		private void SetCommonPathFromSelectedItems()
		{
			#region
			if (Paths == null || Paths.Length == 0)
			{
				// A whole-disk node uses the drive name as its common path.
				CommonPath = Drive.Name;
				return;
			}

			CommonPath = FileFolderHelper.GetCommonPath(Paths);
			#endregion
		}
		#endregion

		#region Methods
		/// <summary>
		/// Location is reset first, which already clears labels; Paths = null then turns the node
		/// back into a DISK.
		/// </summary>
		public void Reset()
		{
			#region
			Drive.IsNewDrive = false;
			Location = NodeLocation.UNUSED;
			Paths = null;
			CustomLabel = null;
			AutoLabel = null;
			WorkFlow = null;
			NotYetTransferred = true;
			#endregion
		}

		/// <summary>
		/// Entering the standard label as a custom label clears the custom label, so LabelType
		/// stays STANDARD.
		/// </summary>
		public void ValidateCustomLabelAgainstStandardLabel(string customLabel)
		{
			#region
			if (customLabel == StandardLabel)
				CustomLabel = null;
			#endregion
		}
		#endregion

		/// <summary>
		/// An MD5 over the sorted paths followed by the m_Identifier text gives 16 bytes, i.e. 32
		/// hex digits, parsed as a Guid; sorting makes the result independent of path order.
		/// </summary>
		public Guid Identifier
		{
			get
			{
				using (MD5 md5Hash = MD5.Create())
				{
					//Paths
					if (Paths != null)
					{
						List<string> sortedItems = Paths.ToList();
						sortedItems.Sort();
						sortedItems.ForEach((item) => md5Hash.TransformBlock(Encoding.Default.GetBytes(item), 0, item.Length, null, 0));
					}

					//Identifier
					md5Hash.TransformFinalBlock(Encoding.Default.GetBytes(m_Identifier.ToString()), 0, m_Identifier.ToString().Length);

					return new Guid(BitConverter.ToString(md5Hash.Hash).Replace("-", string.Empty));
				}
			}
		}

		#region
		/// <summary>
		/// CallerMemberName supplies the calling property's name when no name is passed.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged != null)
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region SourceReviewChangesHandling

		/// <summary>
		/// Pushes CalculatedSourceLabel into the review's source-name field, if the workflow has
		/// such a field.
		/// </summary>
		private void UpdateSourceReviewFieldSourceName()
		{
			if (WorkFlow != null && WorkFlow.SourceReview != null)
			{
				var sourceNameField = WorkFlow.SourceReview.Fields.FirstOrDefault((field) => field.Variable.Equals(SettingProvider.Instance.VAR_SOURCENAME));

				if(sourceNameField != null)
				{
					sourceNameField.SetValue(CalculatedSourceLabel);
				}
			}
		}

		public void SubscribeSourceReviewChanges()
		{
			if (WorkFlow != null && WorkFlow.SourceReview != null)
			{
				foreach (var reviewField in WorkFlow.SourceReview.Fields)
				{
					reviewField.PropertyChanged += ReviewField_PropertyChanged;
				}
			}
		}

		public void UnSubscribeSourceReviewChanges()
		{
			if (WorkFlow != null && WorkFlow.SourceReview != null)
			{
				foreach (var reviewField in WorkFlow.SourceReview.Fields)
				{
					reviewField.PropertyChanged -= ReviewField_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// With a label pattern, any review field change rebuilds the auto label; otherwise only
		/// the source-name field counts.
		/// </summary>
		private void ReviewField_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (WorkFlow != null)
			{
				if (WorkFlow.LabelPatternIsUsed)
				{
					ApplyAutoLabel();
				}
				else if ((sender is ReviewFieldString) && ((sender as ReviewFieldString).Variable == BrateNix.SettingProvider.Instance.VAR_SOURCENAME))
				{
					m_EditingCustomLabelFromReview = ((sender as ReviewFieldString).Editing);
					// While editing, the field value is copied as typed; otherwise a value equal
					// to StandardLabel, or null, clears the custom label so the standard label
					// shows.
					if (m_EditingCustomLabelFromReview || ((sender as ReviewFieldString).Value != null && !(sender as ReviewFieldString).Value.Equals(StandardLabel)))
					{
						CustomLabel = (sender as ReviewFieldString).Value;
					}
					else
					{
						CustomLabel = null;
					}
				}
			}
		}
		#endregion
	}
}
