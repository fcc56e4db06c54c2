using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.Filter;
using MediaEngine.API;

namespace MediaEngine.Interfaces
{
    /// <summary>The MediaEngine class provides all the functions that MediaHub has with regards to working with media files.</summary>
    public interface IMediaEngine : INotifyPropertyChanged
    {
        /// <summary>When MediaEngine is being initialized, this enum is meant to describe where in the process the Engine is.</summary>
        InitializationState InitializationState { get; }

        /// <summary>Controls whether to enable debug logging in the Engine or not. Default is false.</summary>
        bool DebugLoggingEnabled { get; set; }

        /// <summary>Indicates whether or not MediaHub is able to detect a valid MediaEngine installation.</summary>
        bool MediaEngineInstalled { get; }
        
        /// <summary>Making sure the mediaEngine instance gets killed if MediaHub gets switched off without the kill event being sent to MediaEngine.</summary>
        void QuitMediaEngine();

        /// <summary>Makes a ping call to see if MediaEngine is still running.</summary>
        /// <returns>Task of a bool set to true if MediaEngine is running.</returns>
        Task<bool> IsMediaEngineRunning();

        /// <summary>Scans the given folders for media files.</summary>
        /// <param name="paths">Collection containing folders the user wants to scan through for media files.</param>
        /// <param name="blackListFilters">A collection of blacklist (collection of formats that should be ignored in the scan) and whitelist (Masks that determines which files should be imported)</param>
        /// <param name="filterRules">A collection of filterRules</param>
        /// <param name="token">Cancellation token, for cancelling the scan while it's going on.</param>
        /// <returns>Task of a collection containing all the media found during the scan.</returns>
        Task<List<IClip>> IndexMedia(string[] paths, IReadOnlyList<IBlackList> blackListFilters, IFilterRule[] filterRules, CancellationToken token);

        /// <summary>Retrieve detailed metadate for an individual clip.</summary>
        /// <param name="fileName">Path to the clip.</param>
        /// <returns>MetaData for the individual clip.</returns>
        Task<MediaEngineMetaData> ExtractMetaData(string fileName);

        /// <summary>Retrieve a low resolution still from for an individual clip.</summary>
        /// <param name="clipId">The id of the clip in MediaHubs metadata database.</param>
        /// <param name="fileName">Path to the clip.</param>
        /// <param name="size">The number of pixels on the long side of the requested stills.</param>
        /// <param name="format">Which image format is the still to be sent in.</param>
        /// <param name="destination">The destination folder for the still.</param>
        /// <param name="timeBase">The timebase of which metadata is to be encoded in, with the exifdata for the jpgs</param>
        /// <returns>MediaEngineStills containing stilldata for the clip.</returns>
        Task<MediaEngineStills> ExtractStills(Guid clipId, string fileName, int size, string format, string destination, ITimeBase timeBase);

        /// <summary>Retrieve all stills for all clips.</summary>
        /// <param name="settings">Instance providing important other inputs that influences on how the stills are extracted.</param>
        /// <param name="fileNames">All the clips being extracted stills from.</param>
        /// <param name="stillsCollection">An observableCollection where the individual stills get added to, when available.</param>
        void ExtractStills(IExtractStillsSettings settings, Dictionary<Guid, string> fileNames, Utilities.ExtendedClasses.AsyncObservableCollection<IThumbnail> stillsCollection);

        /// <summary>Delete all extracted stills from the still-destination folder.</summary>
        void RemoveStills();
    }
  }
