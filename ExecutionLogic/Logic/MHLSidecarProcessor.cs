/*
 * Writes a one-entry MHL sidecar next to each copied file on a background worker. CreateSidecar
 * queues the work under m_ThreadSync and pulses. The worker loop, started by the constructor,
 * waits on the same monitor, takes items off the queue and writes each sidecar outside the lock. A
 * null result queues a null, which ends the worker; XML, IO and access failures while saving are
 * swallowed.
 */
using ExecutionLogic.Process;
using ExecutionLogic.Sidecar;
using IBusinessLogic.Entities.Process;
using LongPath;
using FenleNex.Win.SharedDependencies.MHL.Legacy;
using System;
using System.Collections.Concurrent;
using System.Threading;
using Utilities.Formatting;

namespace ExecutionLogic.Logic
{
    /// <summary>
    /// Current mhl is created on a perfile basis, simplest solution.
    /// </summary>
    public class MHLSidecarProcessor : ISidecarProcessor
    {
        ConcurrentQueue<SidecarMHL> m_ProcessQueue;
        private readonly Object m_ThreadSync = new Object();

        public MHLSidecarProcessor()
        {
            m_ProcessQueue = new ConcurrentQueue<SidecarMHL>();
            // The single worker keeps running until a null sentinel is dequeued.
            ThreadPool.QueueUserWorkItem(_ => ProcessQueue());
        }

        public void CreateSidecar(IProcessResult result)
        {
            lock (m_ThreadSync)
            {
                if(result != null)
                {
                    m_ProcessQueue.Enqueue(new SidecarMHL(result as CopyFileResultSucces));
                }
                else
                {
                    m_ProcessQueue.Enqueue(null);
                }
                // Pulsing inside the lock means the wake-up cannot slip in between the worker's
                // empty TryDequeue and its Wait.
                Monitor.Pulse(m_ThreadSync);
            }
        }

        private void ProcessQueue()
        {
            while (true)
            {
                SidecarMHL sidecar;
                // The inner while re-checks the queue after every wake-up and only leaves once an
                // item is taken.
                lock (m_ThreadSync)
                {
                    while (!m_ProcessQueue.TryDequeue(out sidecar)) Monitor.Wait(m_ThreadSync);

                }
                //Sentinal
                if (sidecar == null)
                {
                    break;
                }
                // Runs outside the lock, so callers of CreateSidecar are not blocked while the
                // file is written.
                ProcessSidecarMHL(sidecar);
            }
        }

        private void ProcessSidecarMHL(SidecarMHL sidecar)
        {
            MediaHashList mhl = new FenleNex.Win.SharedDependencies.MHL.Legacy.MediaHashList();
            mhl.Creator = null;
            mhl.HedgeDetails = null;
            // Only the file name is stored because the sidecar sits in the same folder. The hash
            // is stored both as given and with its byte order converted.
            mhl.Hashes.Add(new FenleNex.Win.SharedDependencies.MHL.Legacy.Hash()
            {
                HashDate = DateTime.UtcNow,
                LastModificationDate = sidecar.ModificationDate,
                FileIncludingDirectoryPath = Path.GetFileName(sidecar.FileName),
                Size = sidecar.Size,
                Xx64HashBE = sidecar.Hash,
                Xx64Hash = HashFormatting.ConvertEndianess(sidecar.Hash)
            });
            try
            {
                // For example, clip.mov gets clip.mov.mhl.
                Utilities.XML.XmlUtils.Save<MediaHashList>(mhl, sidecar.FileName + ".mhl");
            }
            catch (System.Xml.XmlException)
            {
                //Best effort thing
            }
            catch (System.IO.IOException)
            {
                //Best effort thing
            }
            catch (UnauthorizedAccessException)
            {
                //Best effort thing
            }
        }
    }
}
