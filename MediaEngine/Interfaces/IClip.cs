/*
 * Describes one media clip in a report: identity, file details, technical properties, stills,
 * extended metadata and camera details. PathToProcess is read-only, and Clip derives it from
 * IndexedCodec and FileName.
 */
using System;
using System.Collections.Generic;

namespace MediaEngine.Interfaces {
    public interface IClip {

        Guid Identifier { get; set; }

        string ClipName { get; set; }

        string FileName { get; set; }

        string PathToProcess { get; }

        long Size { get; set; }

        DateTime CreationDate { get; set; }

        ICodec IndexedCodec { get; set; }

        string Kind { get; set; }

        string Codec { get; set; }

        long BitRate { get; set; }

        long HorizontalResolution { get; set; }

        long VerticalResolution { get; set; }

        string AspectRatio { get; set; }

        double FPS { get; set; }

        long FrameCount { get; set; }

        double Duration { get; set; }

        long AudioStreamCount { get; set; }

        string AudioFileName { get; set; }

        Dictionary<string,object> ExtendedMetadata { get; set; }

        List<string> Stills { get; set; }

        /// <summary>
        /// Codec mappings write to this object directly, so it must not be null when they run;
        /// Clip's constructor creates it.
        /// </summary>
        ICameraMetaData CameraMetaData { get; set; }
    }
}
