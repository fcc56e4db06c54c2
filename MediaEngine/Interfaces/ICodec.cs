using MediaEngine.API;
using MediaEngine.Reports;
using System.Collections.Generic;
using IBusinessLogic.Entities.BlackWhiteList;
using MediaEngine.Codecs;

namespace MediaEngine.Interfaces {
    /// <summary>
    /// The camera families a codec can handle.
    /// </summary>
    public enum CodecType {
        RED,
        ARRI,
        GENERAL
    }

    /// <summary>
    /// interface giving minimal information about codec to ME.
    /// </summary>
    public interface ICodec {

        /// <summary>
        /// Filters for which files this codec will take.
        /// </summary>
        IReadOnlyList<IWhiteList> WhiteListFilters { get; }

        /// <summary>
        /// Adds the clips found in the directory to the report. Both lists are passed by ref.
        /// </summary>
        void ProcessMediaInFolder(string directory,ref List<string> mediaFiles,ref IReport report);

        /// <summary>
        /// Fills the clip from the raw metadata and returns it.
        /// </summary>
        Clip MapMetaData(MediaEngineMetaData metaData,Clip clip);

        /// <summary>
        /// If codec has custom behavior for directories this method will inform ME what's the path to process.
        /// </summary>
        string GetPathToProcess(string path);
    }
}
