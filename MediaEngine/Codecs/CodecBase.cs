/*
 * Default codec: each listed file with one of the common video extensions becomes its own clip,
 * and the caller's list is consumed. Subclasses reuse its folder lookup helper, metadata mapping
 * and path hook, and override the filters and per-folder processing to group files into fewer
 * clips.
 */
using IBusinessLogic.Entities.BlackWhiteList;
using MediaEngine.API;
using MediaEngine.Codecs.MetaDataMapping;
using MediaEngine.Interfaces;
using MediaEngine.Reports;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.FileSystem;
using LongPath;

namespace MediaEngine.Codecs
{
	public class CodecBase : ICodec
	{
		public virtual IReadOnlyList<IWhiteList> WhiteListFilters => Array.AsReadOnly(new[]
		{
			new Extension(Constants.AVI_EXT),
			new Extension(Constants.MKV_EXT),
			new Extension(Constants.MOV_EXT),
			new Extension(Constants.MPEG_EXT),
			new Extension(Constants.MPG_EXT),
			new Extension(Constants.MP4_EXT),
			new Extension(Constants.MTS_EXT),
			new Extension(Constants.MXF_EXT)
		});

		public virtual void ProcessMediaInFolder(string directory, ref List<String> mediaFiles, ref IReport report)
		{
			// The folder entry is added even when the list is empty.
			IFolder Folder = AddFolderToReport(directory, ref report);
			foreach (var mediaFile in mediaFiles)
			{
				FileInfo fileInfo = new FileInfo(mediaFile);
				Folder.Media.Add(new Clip() { IndexedCodec = this, ClipName = Path.GetFileNameWithoutExtension(mediaFile), FileName = mediaFile, Size = fileInfo.Length, CreationDate = fileInfo.CreationTimeUtc });
				report.Summary.ClipCount++;
				report.Summary.Size += fileInfo.Length;
			}
			// Every file was turned into a clip, so the caller's list is emptied.
			mediaFiles.Clear();
		}

		public virtual Clip MapMetaData(MediaEngineMetaData metaData, Clip clip)
		{
			return new MetaDataMappings().MapMetaData(metaData, clip);
		}

		protected IFolder AddFolderToReport(string directory, ref IReport report, string clipName = null)
		{
			// FindFolder may return null, and then the scanned directory itself is used.
			string mediaFolder = FileFolderHelper.FindFolder(directory, clipName) ?? directory;
			// The path match ignores case, so repeated calls for the same folder add clips to one
			// entry instead of duplicating it.
			IFolder folder = report.Folders.FirstOrDefault(f => f.Path.Equals(mediaFolder, StringComparison.InvariantCultureIgnoreCase));
			if (folder == null)
			{
				folder = new Folder(mediaFolder);
				report.Folders.Add(folder);
			}
			return folder;
		}

		public virtual string GetPathToProcess(string path)
		{
			return path;
		}
	}
}
