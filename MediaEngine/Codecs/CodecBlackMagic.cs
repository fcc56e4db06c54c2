/*
 * Turns every .braw file in a folder into its own clip and leaves the other files in the shared
 * list.
 */
using IBusinessLogic.Entities.BlackWhiteList;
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
	public class CodecBlackMagic : CodecBase, ICodec
	{
		public override IReadOnlyList<IWhiteList> WhiteListFilters => Array.AsReadOnly(new[]
		{
			new Extension(Constants.BRAW_EXT)
		});

		public override void ProcessMediaInFolder(string directory, ref List<String> mediaFiles, ref IReport report)
		{
			if (mediaFiles.Any(file => file.EndsWith(Constants.BRAW_EXT, StringComparison.InvariantCultureIgnoreCase)))
			{
				// The matches are copied into a separate list before the shared list is pruned
				// below.
				List<string> braw = new List<string>(mediaFiles.Where(file => file.EndsWith(Constants.BRAW_EXT, StringComparison.InvariantCultureIgnoreCase)));
				// Unlike the base method, this creates the folder entry only when at least one
				// .braw file exists.
				IFolder Folder = AddFolderToReport(directory, ref report);
				foreach (var mediaFile in braw)
				{
					FileInfo fileInfo = new FileInfo(mediaFile);
					Folder.Media.Add(new Clip() { IndexedCodec = this, ClipName = Path.GetFileNameWithoutExtension(mediaFile), FileName = mediaFile, Size = fileInfo.Length, CreationDate = fileInfo.CreationTimeUtc });
					report.Summary.ClipCount++;
					report.Summary.Size += fileInfo.Length;
				}
				// Only .braw files are removed, whereas the base method clears the whole list.
				mediaFiles.RemoveAll(file => file.EndsWith(Constants.BRAW_EXT, StringComparison.InvariantCultureIgnoreCase));
			}
		}
	}
}
