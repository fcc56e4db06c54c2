/*
 * Watches Windows logical disks through WMI and turns what it sees into three events: drive added,
 * drive changed and drive removed. The constructor starts two ManagementEventWatcher queries. One
 * polls every second for disks appearing or disappearing. The other polls every five seconds for a
 * change in label or free space. Handlers run on the watcher's own thread and read the disk's
 * Name, VolumeName, DriveType, Size and FreeSpace from the event's TargetInstance before raising
 * the matching event. Dispose detaches and stops both watchers, and only then do the events stop
 * arriving.
 */
using log4net;
using Sentry;
using System;
using System.IO;
using System.Management;
using System.Reflection;

namespace BusinessLogic.Implementation
{
    internal class DriveDetectorThread : IDisposable
    {
        public delegate void DriveAddedEventHandler(object sender, string driveLetter, string volumeLabel,
            DriveType type, long totalSize, long totalFreeSpace);

        public delegate void DriveChangedEventHandler(object sender, string driveLetter, string volumeLabel,
            DriveType type, long totalSize, long totalFreeSpace);

        public delegate void DriveRemovedEventHandler(object sender, string driveLetter);

        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool m_disposed;
        /// <summary>
        /// Both watchers stay null when the platform is not Windows or when creating the first one
        /// throws, and Dispose checks for that.
        /// </summary>
        private ManagementEventWatcher m_MediaConnectWatcher;

        private ManagementEventWatcher m_MediaChangeWatcher;

        public event DriveAddedEventHandler DriveAdded;

        public event DriveChangedEventHandler DriveChanged;

        public event DriveRemovedEventHandler DriveRemoved;

        public DriveDetectorThread()
        {
            // WMI exists on Windows only; elsewhere a half-built watcher ends the process when it
            // is finalised, so none is made and no events come.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                m_Logger.Info("No MediaWatchers: WMI is not available on this system");
                return;
            }

            try
            {
                m_Logger.Debug("MediaConnectWatcher Started");
                // __InstanceOperationEvent matches creations, deletions and modifications of any
                // Win32_LogicalDisk, and WITHIN 1 makes WMI poll once a second, so a plug or
                // unplug is seen within about a second.
                m_MediaConnectWatcher = new ManagementEventWatcher(
                    "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA \"Win32_LogicalDisk\"");
                m_MediaConnectWatcher.EventArrived +=
                    m_MediaConnectWatcher_EventArrived;
                m_MediaConnectWatcher.Start();

                m_Logger.Debug("MediaChangeWatcher Started");
                // Only modifications where the label or free space differs from the previous
                // instance get through, polled every five seconds, so a write that frees or fills
                // space is reported within about five seconds.
                m_MediaChangeWatcher = new ManagementEventWatcher(
                    "SELECT * FROM __InstanceModificationEvent WITHIN 5 WHERE TargetInstance ISA \"Win32_LogicalDisk\" AND (PreviousInstance.VolumeName != TargetInstance.VolumeName OR PreviousInstance.FreeSpace != TargetInstance.FreeSpace)");
                m_MediaChangeWatcher.EventArrived +=
                    m_MediaChangeWatcher_EventArrived;
                m_MediaChangeWatcher.Start();
            }
            catch (Exception exp)
            {
                // If the first watcher fails, the second is never created, yet the object still
                // constructs and simply raises no events.
                m_Logger.Error("Error in starting MediaWatchers: " + exp.Message);
                SentrySdk.CaptureException(exp);
            }
        }

        /// <summary>
        /// There is no finalizer, so the watchers are released only when Dispose is called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every later call a no-op, and it is set even when stopping a watcher
            // throws.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_Logger.Info("Disposing");

                    try
                    {
                        if (m_MediaConnectWatcher != null)
                        {
                            // Detaching the handler before Stop keeps events that arrive during
                            // shutdown from being handed on to listeners.
                            m_MediaConnectWatcher.EventArrived -=
                                m_MediaConnectWatcher_EventArrived;
                            m_MediaConnectWatcher.Stop();
                            m_MediaConnectWatcher.Dispose();
                        }

                        if (m_MediaChangeWatcher != null)
                        {
                            m_MediaChangeWatcher.EventArrived -=
                                m_MediaChangeWatcher_EventArrived;
                            m_MediaChangeWatcher.Stop();
                            m_MediaChangeWatcher.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        m_Logger.Error("Error in disposing MediaWatchers: " + exp.Message);
                        SentrySdk.CaptureException(exp);
                    }
                }
                m_disposed = true;
            }
        }

        /// <summary>
        /// Runs on the watcher's thread, not the UI thread, so listeners must marshal their own
        /// work, as LANRINIAEngine does through the dispatcher.
        /// </summary>
        private void m_MediaConnectWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var evt = e.NewEvent;
            var targetInstance = (ManagementBaseObject)evt["TargetInstance"];
            // ClassName names the concrete event; __InstanceModificationEvent also arrives here
            // but matches no case and is dropped, because changes are reported by the other
            // watcher.
            var eventName = evt.ClassPath.ClassName;

            switch (eventName)
            {
                case "__InstanceCreationEvent":
                    // Null properties, such as VolumeName or Size on an empty card reader, are
                    // passed as empty or zero. Any other failure silently drops the add event.
                    try
                    {
                        LogProperties(targetInstance.Properties);

                        DriveAdded?.Invoke(this, targetInstance.Properties["Name"].Value.ToString(),
                            Convert.ToString(targetInstance.Properties["VolumeName"].Value), (DriveType)Convert.ToInt32(targetInstance.Properties["DriveType"].Value),
                            Convert.ToInt64(targetInstance.Properties["Size"].Value),
                            Convert.ToInt64(targetInstance.Properties["FreeSpace"].Value));
                    }
                    catch
                    {
                    }
                    break;

                case "__InstanceDeletionEvent":
                    // Only Name is read, so a removal is reported even though the disk's other
                    // properties may no longer be meaningful.
                    DriveRemoved?.Invoke(this, targetInstance.Properties["Name"].Value.ToString());
                    break;
            }
        }

        /// <summary>
        /// Any exception while reading the properties, or thrown by a DriveChanged listener, turns
        /// the change into a DriveRemoved for the same Name, so listeners drop a drive whose
        /// details can't be read.
        /// </summary>
        private void m_MediaChangeWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            try
            {
                DriveChanged?.Invoke(this, targetInstance.Properties["Name"].Value.ToString(),
                    Convert.ToString(targetInstance.Properties["VolumeName"].Value), (DriveType)Convert.ToInt32(targetInstance.Properties["DriveType"].Value),
                    Convert.ToInt64(targetInstance.Properties["Size"].Value),
                    Convert.ToInt64(targetInstance.Properties["FreeSpace"].Value));
            }
            catch
            {
                LogProperties(targetInstance.Properties);

                DriveRemoved?.Invoke(this, targetInstance.Properties["Name"].Value.ToString());
            }
        }

        private void LogProperties(PropertyDataCollection properties)
        {
            foreach (var prop in properties)
            {
                var val = prop.Value;
            }
        }
    }
}
