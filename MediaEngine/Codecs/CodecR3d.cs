/*
 * Builds clips only for a folder whose path ends in the RDC suffix. The folder name, without that
 * suffix, fills the patterns for each file kind. R3D files are handled first and, when present,
 * drop the matching MXF proxy and MOV files, so the later MXF and MOV steps see only what is left.
 * Each step sums its matched files into one clip named after the folder and points the clip at the
 * first file in sort order. It then removes its files from the shared list.
 */
using IBusinessLogic.Entities.BlackWhiteList;
using MediaEngine.Interfaces;
using MediaEngine.Reports;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Utilities.FileSystem;
using LongPath;

namespace MediaEngine.Codecs
{
	public class CodecR3d : CodecBase, ICodec
	{
		/// <summary>
		/// MOV and MXF are included because the steps below also build clips from them.
		/// </summary>
		public override IReadOnlyList<IWhiteList> WhiteListFilters => Array.AsReadOnly(new[]
		{
			new Extension(Constants.R3D_EXT),
			new Extension(Constants.MOV_EXT),
			new Extension(Constants.MXF_EXT)
		});

		public override void ProcessMediaInFolder(string directory, ref List<String> mediaFiles, ref IReport report)
		{
			// For any other directory the method returns without touching the list.
			if (directory.EndsWith(Constants.RDC_FOLDER, StringComparison.InvariantCultureIgnoreCase))
			{
				string mediaFolderName = new DirectoryInfo(directory).Name;
				// Strips the suffix's length from the end, so a folder named A001 plus the suffix
				// yields A001.
				mediaFolderName = mediaFolderName.Remove(mediaFolderName.Length - Constants.RDC_FOLDER.Length);
				// Order matters: this step removes proxies that the next two steps would otherwise
				// count as clips.
				ProcessRedWithProxies(directory, mediaFolderName, ref mediaFiles, ref report);
				ProcessMxf(directory, mediaFolderName, ref mediaFiles, ref report);
				ProcessMov(directory, mediaFolderName, ref mediaFiles, ref report);
			}
		}

		private void ProcessRedWithProxies(string directory, string mediaFolderName, ref List<string> mediaFiles, ref IReport report)
		{
			if (mediaFiles.Any(file => file.EndsWith(Constants.R3D_EXT, StringComparison.InvariantCultureIgnoreCase)))
			{
				// Only this pattern ignores case; the MXF and MOV patterns below are
				// case-sensitive.
				RegexOptions regexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled;
				Regex r3dRegex = new Regex(string.Format(Constants.R3D_REGEX, mediaFolderName), regexOptions);
				// Sorting puts the lowest-sorting name first, and that file supplies the clip's
				// file name and creation date.
				List<string> r3dMediaFiles = new List<string>(mediaFiles.Where(file => r3dRegex.Match(Path.GetFileName(file)).Success)
					.OrderBy(file => file));
				// MXF proxies and MOV files that match the folder's patterns are dropped without
				// being counted, so only the R3D clip carries the size.
				if (mediaFiles.Any(file => file.EndsWith(Constants.MXF_EXT, StringComparison.InvariantCultureIgnoreCase)))
				{
					Regex mxfRegex = new Regex(string.Format(Constants.MXF_PROXY_REGEX, mediaFolderName));
					mediaFiles.RemoveAll(file => mxfRegex.Match(Path.GetFileName(file)).Success);
				}
				if (mediaFiles.Any(file => file.EndsWith(Constants.MOV_EXT, StringComparison.InvariantCultureIgnoreCase)))
				{
					Regex movRegex = new Regex(string.Format(Constants.MOV_REGEX, mediaFolderName));
					mediaFiles.RemoveAll(file => movRegex.Match(Path.GetFileName(file)).Success);
				}
				long size = r3dMediaFiles.Sum(r3dMediaFile => new FileInfo(r3dMediaFile).Length);
				// If every R3D-extension file fails the pattern, the list is empty and no clip or
				// folder is added.
				if (r3dMediaFiles.Count > 0)
				{
					IFolder Folder = AddFolderToReport(directory, ref report, mediaFolderName + Constants.RDC_FOLDER);
					FileInfo fileInfo = new FileInfo(r3dMediaFiles[0]);
					Folder.Media.Add(new Clip() { IndexedCodec = this, ClipName = mediaFolderName, FileName = r3dMediaFiles[0], Size = size, CreationDate = fileInfo.CreationTimeUtc });
					report.Summary.ClipCount++;
					report.Summary.Size += size;
				}
				// R3D files that don't match the pattern stay in the list.
				mediaFiles.RemoveAll(mediaFile => r3dMediaFiles.Contains(mediaFile));
			}
		}

		private void ProcessMxf(string directory, string mediaFolderName, ref List<string> mediaFiles, ref IReport report)
		{
			if (mediaFiles.Any(file => file.EndsWith(Constants.MXF_EXT, StringComparison.InvariantCultureIgnoreCase)))
			{
				Regex mxfVideoRegex = new Regex(string.Format(Constants.MXF_VIDEO_REGEX, mediaFolderName));
				List<string> mxfVideoMediaFiles = new List<string>(mediaFiles.Where(file => mxfVideoRegex.Match(Path.GetFileName(file)).Success)
					.OrderBy(file => file));
				// Matches the index part of the first video file's name, which is used to find
				// that clip's audio file.
				Regex indexRegex = new Regex(Constants.MXF_INDEX_REGEX);
				long size = mxfVideoMediaFiles.Sum(mxfVideoFile => new FileInfo(mxfVideoFile).Length);
				if (mxfVideoMediaFiles.Count > 0)
				{
					IFolder Folder = AddFolderToReport(directory, ref report, mediaFolderName + Constants.RDC_FOLDER);
					string indexClip = indexRegex.Match(Path.GetFileName(mxfVideoMediaFiles[0])).Groups[Constants.INDEX_PARAMETER].Value;
					Regex mxfAudioRegex = new Regex(string.Format(Constants.MXF_AUDIO_REGEX, mediaFolderName, indexClip));
					// AudioFileName stays null when no audio file matches, and the audio file's
					// size is not part of the clip total.
					string audioFile = mediaFiles.FirstOrDefault(file => mxfAudioRegex.Match(Path.GetFileName(file)).Success);
					FileInfo fileInfo = new FileInfo(mxfVideoMediaFiles[0]);
					Folder.Media.Add(new Clip() { IndexedCodec = this, ClipName = mediaFolderName, FileName = mxfVideoMediaFiles[0], Size = size, CreationDate = fileInfo.CreationTimeUtc, AudioFileName = audioFile });
					report.Summary.ClipCount++;
					report.Summary.Size += size;
				}
				// Every MXF file is removed here, including the audio file and any file that
				// matches neither pattern.
				mediaFiles.RemoveAll(file => file.EndsWith(Constants.MXF_EXT, StringComparison.InvariantCultureIgnoreCase));
			}
		}

		private void ProcessMov(string directory, string mediaFolderName, ref List<string> mediaFiles, ref IReport report)
		{
			if (mediaFiles.Any(file => file.EndsWith(Constants.MOV_EXT, StringComparison.InvariantCultureIgnoreCase)))
			{
				Regex movRegex = new Regex(string.Format(Constants.MOV_REGEX, mediaFolderName));
				List<string> movMediaFiles = new List<string>(mediaFiles.Where(file => movRegex.Match(Path.GetFileName(file)).Success)
					.OrderBy(file => file));
				long size = movMediaFiles.Sum(movFile => new FileInfo(movFile).Length);
				if (movMediaFiles.Count > 0)
				{
					IFolder Folder = AddFolderToReport(directory, ref report, mediaFolderName + Constants.RDC_FOLDER);
					FileInfo fileInfo = new FileInfo(movMediaFiles[0]);
					Folder.Media.Add(new Clip() { IndexedCodec = this, ClipName = mediaFolderName, FileName = movMediaFiles[0], Size = size, CreationDate = fileInfo.CreationTimeUtc });
					report.Summary.ClipCount++;
					report.Summary.Size += size;
				}
				// All MOV files are removed, whether or not they matched.
				mediaFiles.RemoveAll(file => file.EndsWith(Constants.MOV_EXT, StringComparison.InvariantCultureIgnoreCase));
			}
		}
	}
}
