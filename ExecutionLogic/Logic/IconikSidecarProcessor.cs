using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IBusinessLogic.Entities.Process;
using ExecutionLogic.Sidecar;
using Utilities.StringExtensions;
using ExecutionLogic.Process;

namespace ExecutionLogic.Logic
{
    /// <summary>
    /// A job used to create iconik sidecar metadata files.
    /// </summary>
    public class IconikSidecarProcessor : ISidecarProcessor
    {
        #region Private members

        private readonly object m_ThreadSync = new object();

        /// <summary>
        /// A null entry in this queue is the stop marker for the worker thread.
        /// </summary>
        private ConcurrentQueue<Tuple<string, string>>              m_ProcessQueue;
        private Dictionary<string, string>                          m_IconikParameters;
        private Dictionary<string, Dictionary<string, string>>      m_ClipReviewValues;
        private string[]                                            m_IconikSidecarExtensions;
        #endregion

        #region Constructor

        public IconikSidecarProcessor(Dictionary<string, string> iconikParameters,                            // iconik default template/static values
                                      Dictionary<string, Dictionary<string, string>> clipReviewValues,        // iconik dynamic metadata for clipreview
                                      string[] iconikSidecarExtensions)
        {
            m_IconikParameters        = iconikParameters;
            m_ClipReviewValues        = clipReviewValues;
            m_IconikSidecarExtensions = iconikSidecarExtensions;
            m_ProcessQueue            = new ConcurrentQueue<Tuple<string, string>>();
            // Get Queue handlers threaded when instanciated ...
            ThreadPool.QueueUserWorkItem(_ => ProcessQueue());
        }
        #endregion

        #region Public methods

        public void CreateSidecar(IProcessResult result)
        {
            // Enqueue and Pulse happen under the same lock the worker waits on, so a wake-up
            // cannot be lost between its failed dequeue and its Wait.
            lock (m_ThreadSync)
            {
                // Last item in the queue to end the processing threads
                if (result == null) m_ProcessQueue.Enqueue(null);
                else
                {
                    // Any result other than null is assumed to be a copy success; another type
                    // gives null here and the access below throws.
                    CopyFileResultSucces copyResult = result as CopyFileResultSucces;
                    // Don't create sidecars for hidden files or .json files
                    if (!copyResult.FileInformation.Hidden)
                    {
                        if (!copyResult.Source.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A null or empty extension list means sidecars are written for every
                            // file that passes the filters above.
                            if (m_IconikSidecarExtensions == null || 
                                m_IconikSidecarExtensions.Length == 0 ||
                                copyResult.Source.EndsWithAny(StringComparison.InvariantCultureIgnoreCase, m_IconikSidecarExtensions))
                            {
                                m_ProcessQueue.Enqueue(new Tuple<string, string>(copyResult.Source, copyResult.Destination));
                            }
                        }
                    }
                }
                // Wake up any queue handler to process the file...
                Monitor.Pulse(m_ThreadSync);
            }
        }
        #endregion

        #region Private methods

        private void ProcessQueue()
        {
            Tuple<string, string> source;
            while (true)
            {
                lock (m_ThreadSync)
                {
                    // Only one worker thread is started, so a single Pulse per enqueue is enough.
                    while (!m_ProcessQueue.TryDequeue(out source))
                    {
                        Monitor.Wait(m_ThreadSync);
                    }
                }

                // The worker exits on the null marker and leaves any items queued behind it.
                if (source == null) break;
                else
                {
                    ProcessSidecarIconik(source);
                }
            }
        }

        private void ProcessSidecarIconik(Tuple<string, string> sidecar)
        {
            try
            {
                // The sidecar sits next to the destination with its extension replaced by .json,
                // so two files that differ only by extension write to the same sidecar.
                using (FileStream fileStream = new FileStream(LongPath.Path.ChangeExtension(sidecar.Item2, ".json"), FileMode.Create))
                {
                    using (TextWriter tw = new System.IO.StreamWriter(fileStream))
                    {
                        tw.WriteLine(CreateIconikSidecar(sidecar.Item1));
                        // Set the Length = to the Length of the current stream
                        fileStream.SetLength(fileStream.Position);
                    }
                }
            }
            catch { } // Create METADATA file in a best effort - If not possible (duplicates, file open elsewhere ...) continue
        }

        private string CreateIconikSidecar(string fileName)
        {
            string json;
            // If there is not any clipreview metadata (since it is opt-in) use default iconik local defaults (static)
            if (m_ClipReviewValues == null || m_ClipReviewValues.Count == 0) json = new SidecarIconik(m_IconikParameters).ToString();
            else
            {
                // Start with the default/static defaults
                Dictionary<string, string> dynamicDefaults = m_IconikParameters.ToDictionary(k => k.Key, k => k.Value.ToString());

                Dictionary<string, string> currentMetadata;
                // Clip review values are looked up by the full source path, so the key must match
                // the source string exactly, including case under the default comparer.
                m_ClipReviewValues.TryGetValue(fileName, out currentMetadata);

                // Update those dynamic defaults with current metadata
                if (currentMetadata != null)
                {
                    foreach (var m in currentMetadata)
                    {
                        // Clip values override defaults with the same key and add new keys;
                        // defaults with no matching clip value are kept.
                        dynamicDefaults[m.Key] = m.Value;
                    }
                }
                // ... if not use only dynamic defaults ...
                json = new SidecarIconik(dynamicDefaults).ToString();
            }
            return json;

        }
        #endregion
    }
}
