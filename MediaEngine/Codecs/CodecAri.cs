/*
 * Turns a folder's ARI files, and then its HDE files, into at most one report clip each. Each
 * block picks files by a name pattern and sums their sizes. It names the clip from a pattern group
 * in the first match and files it under the folder the base helper resolves. It then removes the
 * matched files from the shared list.
 */
using MediaEngine.API;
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
	public class CodecAri : CodecBase, ICodec
	{
		/// <summary>
		/// Replaces, rather than adds to, the base class extension list.
		/// </summary>
		public override IReadOnlyList<IWhiteList> WhiteListFilters => Array.AsReadOnly(new[]
		{
			new Extension(Constants.ARI_EXT),
			new Extension(Constants.ARI_HDE_EXT)
		});

		public override void ProcessMediaInFolder(string directory, ref List<String> mediaFiles, ref IReport report)
		{
			// The extension test only gates the block; the pattern below decides which files make
			// up the clip.
			if (mediaFiles.Any(file => file.EndsWith(Constants.ARI_EXT, StringComparison.InvariantCultureIgnoreCase)))
			{
				Regex ariRegex = new Regex(Constants.ARI_REGEX);
				List<string> mediaFilesAri = mediaFiles.Where(file => ariRegex.Match(Path.GetFileName(file)).Success).ToList();
				long size = 0;
				// The sizes of all matched files are summed, so the clip's size covers every file
				// in the group, not just the one it points to.
				mediaFilesAri.ForEach(file => size += new FileInfo(file).Length);
				// Clip name and file name come from the first matched file.
				string firstAri = mediaFilesAri.FirstOrDefault() ?? mediaFiles[0];
				// When no file matched the pattern, the fallback is the list's first file, the
				// match then fails and the clip name comes out empty.
				string clipName = ariRegex.Match(Path.GetFileName(firstAri)).Groups[Constants.FILE_PARAMETER].Value;
				AddFolderToReport(directory, ref report, clipName).Media.Add(new Clip() { IndexedCodec = this, ClipName = clipName, FileName = firstAri, Size = size, CreationDate = new FileInfo(firstAri).CreationTimeUtc });
				report.Summary.ClipCount++;
				report.Summary.Size += size;
				// Only the pattern matches are removed, so the second block runs on what remains.
				mediaFiles.RemoveAll(mediaFile => mediaFilesAri.Contains(mediaFile));
			}
			if (mediaFiles.Any(file => file.EndsWith(Constants.ARI_HDE_EXT, StringComparison.InvariantCultureIgnoreCase)))
			{
				Regex arxRegex = new Regex(Constants.ARI_HDE_REGEX);
				List<string> mediaFilesArx = mediaFiles.Where(file => arxRegex.Match(Path.GetFileName(file)).Success).ToList();
				long size = 0;
				mediaFilesArx.ForEach(file => size += new FileInfo(file).Length);
				// Clip name and file name come from the first matched HDE file.
				string firstArx = mediaFilesArx.FirstOrDefault() ?? mediaFiles[0];
				string clipName = arxRegex.Match(Path.GetFileName(firstArx)).Groups[Constants.FILE_PARAMETER].Value;
				AddFolderToReport(directory, ref report, clipName).Media.Add(new Clip() { IndexedCodec = this, ClipName = clipName, FileName = firstArx, Size = size, CreationDate = new FileInfo(firstArx).CreationTimeUtc });
				report.Summary.ClipCount++;
				report.Summary.Size += size;
				mediaFiles.RemoveAll(mediaFile => mediaFilesArx.Contains(mediaFile));
			}
		}

		/// <summary>
		/// The containing folder is processed, since one clip is built from many files in it.
		/// </summary>
		public override string GetPathToProcess(string path)
		{
			return Path.GetDirectoryName(path);
		}
	}
}
