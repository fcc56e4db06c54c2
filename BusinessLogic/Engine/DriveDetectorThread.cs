/*
 * Watches Windows Management Instrumentation for logical disks that appear, disappear or change,
 * and raises those as .NET events carrying drive letter, label, type, size and free space. The
 * constructor starts two polling watchers. Their callbacks read the TargetInstance of each WMI
 * event and raise DriveAdded, DriveRemoved or DriveChanged, and Dispose detaches, stops and
 * disposes the watchers. Failures in starting, disposing or handling are logged and sent to Sentry
 * instead of thrown, so a failed start can leave one or both watchers absent. Events are raised on
 * the watchers' callback threads, not on the thread that created this object.
 */
#region

using System;
using System.IO;
using System.Management;
using System.Reflection;
using IBusinessLogic.Classes;
using log4net;
using Sentry;

#endregion

namespace BusinessLogic.Engine
{
    internal class DriveDetectorThread : IDisposable
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);


        // Define a new delegate type for each event we want to expose.
        public delegate void DriveAddedEventHandler(object sender, string driveLetter, string volumeLabel,
            DriveType type, long totalSize,
            long totalFreeSpace);

        public event DriveAddedEventHandler DriveAdded;

        public delegate void DriveChangedEventHandler(
            object sender, string driveLetter, string volumeLabel, DriveType type, long totalSize, long totalFreeSpace);

        public event DriveChangedEventHandler DriveChanged;

        public delegate void DriveRemovedEventHandler(object sender, string driveLetter);

        public event DriveRemovedEventHandler DriveRemoved;

        /// <summary>
        /// Guards against a second Dispose call.
        /// </summary>
        private bool m_disposed;
        private ManagementEventWatcher mediaConnectWatcher;
        private ManagementEventWatcher mediaChangeWatcher;

        public DriveDetectorThread()
        {
            // Both watchers start inside one try, so if the first one's constructor or Start
            // throws, the second is never created. Its field then stays null, which is why Dispose
            // checks each watcher for null.
            try
            {
                {
                    m_Logger.Debug("MediaConnectWatcher Started");
                    // WITHIN 1 makes WMI poll every second. __InstanceOperationEvent matches
                    // creations, deletions and modifications, and the handler acts only on
                    // creations and deletions.
                    mediaConnectWatcher =
                        new ManagementEventWatcher(
                            "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA \"Win32_LogicalDisk\"");
                    mediaConnectWatcher.EventArrived += m_MediaConnectWatcher_EventArrived;
                    mediaConnectWatcher.Start();
                }

                {
                    m_Logger.Debug("MediaChangeWatcher Started");
                    // Polled every 5 seconds and limited to changes of the volume label or free
                    // space, so a modification of any other property raises no event.
                    mediaChangeWatcher =
                        new ManagementEventWatcher(
                            "SELECT * FROM __InstanceModificationEvent WITHIN 5 WHERE TargetInstance ISA \"Win32_LogicalDisk\" AND (PreviousInstance.VolumeName != TargetInstance.VolumeName OR PreviousInstance.FreeSpace != TargetInstance.FreeSpace)");
                    mediaChangeWatcher.EventArrived += m_MediaChangeWatcher_EventArrived;
                    mediaChangeWatcher.Start();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error($@"Error in starting MediaWatchers: {ex.Message}");
                SentrySdk.CaptureException(ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Each watcher is detached from its handler, stopped, then disposed. Both share one try,
        /// so an exception while cleaning up the first watcher skips cleanup of the second.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
                // If disposing equals true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    m_Logger.Info("Disposing");
                    try
                    {
                        if (mediaConnectWatcher != null)
                        {
                            mediaConnectWatcher.EventArrived -= m_MediaConnectWatcher_EventArrived;
                            mediaConnectWatcher.Stop();
                            mediaConnectWatcher.Dispose();
                        }

                        if (mediaChangeWatcher != null)
                        {
                            mediaChangeWatcher.EventArrived -= m_MediaChangeWatcher_EventArrived;
                            mediaChangeWatcher.Stop();
                            mediaChangeWatcher.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Error($@"Error in disposing MediaWatchers: {ex.Message}");
                        SentrySdk.CaptureException(ex);
                    }
                }

            // Set even when disposing is false, so any later call does nothing.
            m_disposed = true;
        }

        /// <summary>
        /// Receives every operation event from the connect watcher. The class name of NewEvent
        /// tells which kind of event it is, and TargetInstance holds the Win32_LogicalDisk
        /// snapshot.
        /// </summary>
        private void m_MediaConnectWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var mbo = e.NewEvent;
            var targetInstance = (ManagementBaseObject) mbo["TargetInstance"];

            // Modification events match no case and are ignored here; the change watcher reports
            // them instead.
            switch (mbo.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    // WMI DriveType numbers share their values with System.IO.DriveType, so 2
                    // casts to Removable and 5 to CDRom. A null Size, as an empty reader slot may
                    // report, becomes 0 through Convert.ToInt64.
                    try
                    {
                        LogProperties(targetInstance.Properties);
                        // Size and FreeSpace are converted to long. A null VolumeName becomes an
                        // empty string; a null Name makes ToString throw and the addition is logged.
                        DriveAdded?.Invoke(this, targetInstance.Properties["Name"].Value.ToString(),
                            Convert.ToString(targetInstance.Properties["VolumeName"].Value),
                            (DriveType) Convert.ToInt32(targetInstance.Properties["DriveType"].Value),
                            Convert.ToInt64(targetInstance.Properties["Size"].Value),
                            Convert.ToInt64(targetInstance.Properties["FreeSpace"].Value));
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Error($@"Error in handling drive addition: {ex.Message}");
                        SentrySdk.CaptureException(ex);
                    }

                    break;
                case "__InstanceDeletionEvent":
                    // Only Name is read on removal. This call has no try around it, so an
                    // exception from a subscriber or from a null Name leaves the callback.
                    DriveRemoved?.Invoke(this, targetInstance.Properties["Name"].Value.ToString());
                    break;
            }
        }

        /// <summary>
        /// Reading and raising are kept in separate try blocks. A subscriber's exception in
        /// DriveChanged is therefore logged and not taken for a read failure, which would announce
        /// the drive as removed.
        /// </summary>
        private void m_MediaChangeWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var mbo = e.NewEvent;
            var targetInstance = (ManagementBaseObject) mbo["TargetInstance"];

            // Declared before the try so the values read there are still in scope for the second
            // try that raises DriveChanged.
            string name, volumeLabel;
            DriveType type;
            long totalSize, totalFreeSpace;
            try
            {
                name = targetInstance.Properties["Name"].Value.ToString();
                volumeLabel = Convert.ToString(targetInstance.Properties["VolumeName"].Value);
                type = (DriveType) Convert.ToInt32(targetInstance.Properties["DriveType"].Value);
                totalSize = Convert.ToInt64(targetInstance.Properties["Size"].Value);
                totalFreeSpace = Convert.ToInt64(targetInstance.Properties["FreeSpace"].Value);
            }
            catch
            {
                // Any failure in reading or converting the properties leads here. The drive is
                // then announced as removed instead of changed.
                LogProperties(targetInstance.Properties);
                DriveRemoved?.Invoke(this, targetInstance.Properties["Name"].Value.ToString());
                return;
            }

            // Reached only when all five properties were read and converted without error.
            try
            {
                DriveChanged?.Invoke(this, name, volumeLabel, type, totalSize, totalFreeSpace);
            }
            catch (Exception ex)
            {
                m_Logger.Error($@"Error in handling drive change: {ex.Message}");
                SentrySdk.CaptureException(ex);
            }
        }

        private void LogProperties(PropertyDataCollection properties)
        {
            foreach (PropertyData p in properties)
            {
                _ = p.Value;
            }
        }
    }
}
