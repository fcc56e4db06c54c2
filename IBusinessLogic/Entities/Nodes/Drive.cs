using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using HedgeEnabled.JsonModel;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace IBusinessLogic.Entities.Nodes
{
    /// <summary>
    /// One drive or mount root that nodes are made on. Size, free space, label, type and file
    /// system come from <see cref="DriveInfo"/>. Disk model and interface, eject, recycle-bin size
    /// and write protection are read from Windows and give an empty value, 0, false or a failure
    /// result elsewhere. The engine refreshes the label and the free space through the setters.
    /// </summary>
    public class Drive : INotifyPropertyChanged
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        /// <summary>
        /// The label a drive without one gets, the same the engine gives it, so logs and search
        /// patterns always have a name.
        /// </summary>
        private const string UNTITLED_VOLUME_NAME = "UNTITLED";

        /// <summary>
        /// The property name Node listens for to recount the bytes of an unused or destination
        /// node; raised whenever the used bytes change.
        /// </summary>
        private const string TOTAL_BYTES_OF_DATA = "TotalBytesOfData";

        /// <summary>
        /// How often and how long apart a volume lock is tried before an eject gives up.
        /// </summary>
        private const int LOCK_VOLUME_RETRIES = 10;
        private const int LOCK_VOLUME_RETRY_DELAY_MILLISECONDS = 300;

        private const string LINUX_MOUNTS_FILE = "/proc/mounts";

        #endregion

        #region Native

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;

        private const uint FSCTL_LOCK_VOLUME = 0x00090018;
        private const uint FSCTL_DISMOUNT_VOLUME = 0x00090020;
        private const uint IOCTL_STORAGE_MEDIA_REMOVAL = 0x002D4804;
        private const uint IOCTL_STORAGE_EJECT_MEDIA = 0x002D4808;

        private const uint FILE_READ_ONLY_VOLUME = 0x00080000;

        private const int S_OK = 0;

        /// <summary>
        /// SHQUERYRBINFO as a 32-bit process sees it: shellapi.h packs its structures on 1 byte
        /// there, so the first size follows cbSize directly (20 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct SHQUERYRBINFO32
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        /// <summary>
        /// SHQUERYRBINFO as a 64-bit process sees it: natural alignment (24 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SHQUERYRBINFO64
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHQueryRecycleBinW")]
        private static extern int SHQueryRecycleBin32(string pszRootPath, ref SHQUERYRBINFO32 pSHQueryRBInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHQueryRecycleBinW")]
        private static extern int SHQueryRecycleBin64(string pszRootPath, ref SHQUERYRBINFO64 pSHQueryRBInfo);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetVolumeInformation(string lpRootPathName, StringBuilder lpVolumeNameBuffer, int nVolumeNameSize,
            out uint lpVolumeSerialNumber, out uint lpMaximumComponentLength, out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer, int nFileSystemNameSize);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// DeviceIoControl with a one-byte input, for PREVENT_MEDIA_REMOVAL (a BOOLEAN).
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, ref byte lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        #endregion

        #region Variables

        private readonly object m_HedgeEnabledLock = new object();

        private string m_VolumeName;

        private long m_BytesAvailable;

        private bool m_IsNewDrive;

        private HedgeEnabledModel m_HedgeEnabled;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads the drive at once: label, sizes, type and file system from DriveInfo, and on
        /// Windows the disk model and interface from WMI. A drive that cannot be read (not ready,
        /// or gone) keeps empty values and sizes of 0 rather than throwing.
        /// </summary>
        /// <param name="driveLetter">
        /// The root in any of the forms the callers pass: "E:\" (DriveInfo), "E:" (WMI), or a mount
        /// root such as "/" or "/media/card" elsewhere.
        /// </param>
        /// <param name="isNew">Whether the drive was plugged in while the program ran.</param>
        /// <exception cref="ArgumentException">driveLetter is null or empty.</exception>
        public Drive(string driveLetter, bool isNew)
        {
            #region
            if (string.IsNullOrWhiteSpace(driveLetter))
                throw new ArgumentException("A drive letter or root is required.", nameof(driveLetter));

            NormaliseRoot(driveLetter.Trim(), out string letter, out string name);
            DriveLetter = letter;
            Name = name;
            m_IsNewDrive = isNew;

            DriveInfo driveInfo = ReadOrDefault(() => new DriveInfo(Name), null, "DriveInfo");
            StorageType = driveInfo == null ? DriveType.Unknown : ReadOrDefault(() => driveInfo.DriveType, DriveType.Unknown, "DriveType");

            string volumeLabel = string.Empty;
            string fileSystem = string.Empty;
            if (driveInfo != null && ReadOrDefault(() => driveInfo.IsReady, false, "IsReady"))
            {
                TotalBytesSize = ReadOrDefault(() => driveInfo.TotalSize, 0L, "TotalSize");
                m_BytesAvailable = ReadOrDefault(() => driveInfo.TotalFreeSpace, 0L, "TotalFreeSpace");
                volumeLabel = ReadOrDefault(() => driveInfo.VolumeLabel, string.Empty, "VolumeLabel");
                fileSystem = ReadOrDefault(() => driveInfo.DriveFormat, string.Empty, "DriveFormat");
            }
            m_VolumeName = string.IsNullOrEmpty(volumeLabel) ? UNTITLED_VOLUME_NAME : volumeLabel;

            IsWindowsDrive = DetermineIsSystemDrive();

            string diskModel = string.Empty;
            string diskInterface = string.Empty;
            if (IsWindows && IsDriveLetterForm(DriveLetter) && StorageType != DriveType.Network)
            {
                try
                {
                    ReadDiskModelAndInterface(DriveLetter, out diskModel, out diskInterface);
                }
                catch (Exception ex)
                {
                    m_Logger.Debug($"Reading the disk model of {DriveLetter} failed: {ex.Message}");
                }
            }
            ExtendedInformation = new DriveExtendedInformation(fileSystem, diskModel, diskInterface);

            Vendor = ExtendedInformation.DiskModel.IndexOf("RDX", StringComparison.OrdinalIgnoreCase) >= 0
                ? DriveVendor.RDX
                : DriveVendor.Unknown;
            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the drive without its trailing separator: "E:" on Windows, "/media/card" for a
        /// mount root elsewhere ("/" stays "/"). Callers build "{DriveLetter}\folder" from it and
        /// compare a path with its trailing backslashes trimmed against it.
        /// </summary>
        public string DriveLetter { get; }

        /// <summary>
        /// Gets the root with its trailing separator: "E:\" on Windows, "/media/card/" or "/"
        /// elsewhere. It is the common path of a whole-drive node and the root paths are combined
        /// with.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the volume label; a drive without one reads "UNTITLED". Setting it raises
        /// PropertyChanged("VolumeName"), which Node turns into a new standard label.
        /// </summary>
        public string VolumeName
        {
            get { return m_VolumeName; }
            set
            {
                #region
                string volumeName = value ?? string.Empty;
                if (m_VolumeName != volumeName)
                {
                    m_VolumeName = volumeName;
                    NotifyPropertyChanged();
                }
                #endregion
            }
        }

        /// <summary>
        /// Gets or sets the free bytes of the volume. Setting a new value also changes
        /// <see cref="BytesInUse"/> and raises "TotalBytesOfData", on which Node recounts the bytes
        /// of unused and destination nodes.
        /// </summary>
        public long BytesAvailable
        {
            get { return Interlocked.Read(ref m_BytesAvailable); }
            set
            {
                #region
                if (Interlocked.Exchange(ref m_BytesAvailable, value) != value)
                {
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(BytesInUse));
                    NotifyPropertyChanged(TOTAL_BYTES_OF_DATA);
                }
                #endregion
            }
        }

        /// <summary>
        /// Gets the capacity of the volume in bytes, 0 when it could not be read.
        /// </summary>
        public long TotalBytesSize { get; }

        /// <summary>
        /// Gets the bytes in use: capacity minus free bytes, never below 0.
        /// </summary>
        public long BytesInUse
        {
            get { return Math.Max(0L, TotalBytesSize - BytesAvailable); }
        }

        /// <summary>
        /// Gets the bytes in this drive's recycle bin, asked from the shell on each read (Windows);
        /// 0 elsewhere, for network drives, and when the shell cannot tell.
        /// </summary>
        public long SizeOfRecycleBin
        {
            get
            {
                #region
                if (!IsWindows || !(StorageType == DriveType.Fixed || StorageType == DriveType.Removable))
                    return 0;

                try
                {
                    return QueryRecycleBinSize(Name);
                }
                catch (Exception ex)
                {
                    m_Logger.Debug($"Reading the recycle bin size of {DriveLetter} failed: {ex.Message}");
                    return 0;
                }
                #endregion
            }
        }

        /// <summary>
        /// Gets or sets the bytes to keep free on the drive. Shared by every destination node on
        /// it.
        /// </summary>
        public long ReservedNumberOfBytes { get; set; }

        /// <summary>
        /// Gets the kind of drive (fixed, removable, network, ...); Unknown when it could not be
        /// read.
        /// </summary>
        public DriveType StorageType { get; }

        /// <summary>
        /// Gets whether this is the system drive: the drive Windows is on, or the root "/"
        /// elsewhere.
        /// </summary>
        public bool IsWindowsDrive { get; }

        /// <summary>
        /// Gets or sets whether the drive was plugged in while the program ran and has not been
        /// used since; the UI shows a badge for it.
        /// </summary>
        public bool IsNewDrive
        {
            get { return m_IsNewDrive; }
            set
            {
                #region
                if (m_IsNewDrive != value)
                {
                    m_IsNewDrive = value;
                    NotifyPropertyChanged();
                }
                #endregion
            }
        }

        /// <summary>
        /// Gets whether the volume can only be read, checked on each read: the volume's read-only
        /// flag on Windows, the "ro" mount option in /proc/mounts on Linux, false where neither can
        /// be asked.
        /// </summary>
        public bool WriteProtected
        {
            get
            {
                #region
                try
                {
                    if (IsWindows)
                        return IsReadOnlyWindowsVolume(Name);

                    return IsReadOnlyMount(DriveLetter);
                }
                catch (Exception ex)
                {
                    m_Logger.Debug($"Reading the write protection of {DriveLetter} failed: {ex.Message}");
                    return false;
                }
                #endregion
            }
        }

        /// <summary>
        /// Gets whether <see cref="Eject"/> can be tried: on Windows a removable, optical, USB or
        /// FireWire drive that is not the system drive. Always false elsewhere.
        /// </summary>
        public bool IsEjectable
        {
            get
            {
                #region
                if (!IsWindows || IsWindowsDrive || !IsDriveLetterForm(DriveLetter))
                    return false;

                return StorageType == DriveType.Removable
                    || StorageType == DriveType.CDRom
                    || string.Equals(ExtendedInformation.DiskInterface, "USB", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ExtendedInformation.DiskInterface, "1394", StringComparison.OrdinalIgnoreCase);
                #endregion
            }
        }

        /// <summary>
        /// Gets the maker of the drive, RDX when the disk model names it.
        /// </summary>
        public DriveVendor Vendor { get; }

        /// <summary>
        /// Gets the file system, disk model and disk interface; none of them is null.
        /// </summary>
        public DriveExtendedInformation ExtendedInformation { get; }

        /// <summary>
        /// Gets the per-drive settings kept in the hidden HedgeEnabled.json on the drive root,
        /// read on first use. Setting one of its properties rewrites that file.
        /// </summary>
        public HedgeEnabledModel HedgeEnabled
        {
            get
            {
                #region
                lock (m_HedgeEnabledLock)
                {
                    if (m_HedgeEnabled == null)
                        m_HedgeEnabled = global::HedgeEnabled.HedgeEnabledProvider.GetHedgeEnabledModel(Name);

                    return m_HedgeEnabled;
                }
                #endregion
            }
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dismounts and ejects the media (Windows): locks the volume, dismounts it, allows media
        /// removal and ejects. Gives false and the reason when the drive is not ejectable, in use,
        /// or not on Windows.
        /// </summary>
        /// <param name="message">What happened, for the user or the log.</param>
        /// <returns>True when the media was ejected.</returns>
        public bool Eject(out string message)
        {
            #region
            if (!IsWindows)
            {
                message = $"Ejecting {DriveLetter} is only supported on Windows.";
                return false;
            }

            if (IsWindowsDrive || !IsDriveLetterForm(DriveLetter))
            {
                message = $"{DriveLetter} cannot be ejected.";
                return false;
            }

            try
            {
                bool ejected = EjectVolume(out message);
                m_Logger.Debug($"Eject {DriveLetter}: {message}");
                return ejected;
            }
            catch (Exception ex)
            {
                message = $"Ejecting {DriveLetter} failed: {ex.Message}";
                m_Logger.Debug(message);
                return false;
            }
            #endregion
        }

        /// <summary>
        /// The label and letter, as the visible-disks menu shows the drive.
        /// </summary>
        public override string ToString()
        {
            return $"{VolumeName} ({DriveLetter})";
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// "E:\", "E:" and "e:/" give DriveLetter "E:" and Name "E:\". Any other root keeps its
        /// text without trailing separators as DriveLetter and gets one separator as Name; a bare
        /// separator ("/") is both.
        /// </summary>
        private static void NormaliseRoot(string root, out string driveLetter, out string name)
        {
            #region
            if (IsDriveLetterForm(root))
            {
                driveLetter = char.ToUpperInvariant(root[0]) + ":";
                name = driveLetter + "\\";
                return;
            }

            string trimmed = root.TrimEnd('\\', '/');
            if (trimmed.Length == 0)
            {
                driveLetter = name = Path.DirectorySeparatorChar.ToString();
                return;
            }

            driveLetter = trimmed;
            name = trimmed + Path.DirectorySeparatorChar;
            #endregion
        }

        /// <summary>
        /// Whether the text is a drive letter with a colon and nothing after it but separators.
        /// </summary>
        private static bool IsDriveLetterForm(string root)
        {
            return root.Length >= 2
                && ((root[0] >= 'A' && root[0] <= 'Z') || (root[0] >= 'a' && root[0] <= 'z'))
                && root[1] == ':'
                && root.Substring(2).Trim('\\', '/').Length == 0;
        }

        private T ReadOrDefault<T>(Func<T> read, T defaultValue, string what)
        {
            try
            {
                return read();
            }
            catch (Exception ex)
            {
                m_Logger.Debug($"Reading {what} of {Name} failed: {ex.Message}");
                return defaultValue;
            }
        }

        private bool DetermineIsSystemDrive()
        {
            #region
            if (!IsWindows)
                return Name == "/";

            string windowsFolder = ReadOrDefault(() => Environment.GetFolderPath(Environment.SpecialFolder.Windows), string.Empty, "the Windows folder");
            if (string.IsNullOrEmpty(windowsFolder))
                windowsFolder = ReadOrDefault(() => Environment.SystemDirectory, string.Empty, "the system folder");
            if (string.IsNullOrEmpty(windowsFolder))
                return false;

            string systemRoot = ReadOrDefault(() => Path.GetPathRoot(windowsFolder), string.Empty, "the system root");
            return string.Equals(systemRoot, Name, StringComparison.OrdinalIgnoreCase);
            #endregion
        }

        /// <summary>
        /// WMI: Win32_LogicalDisk → Win32_DiskPartition → Win32_DiskDrive, taking Model and
        /// InterfaceType of the first disk found. Windows only: under Mono a half-built WMI object
        /// kills the process when finalised, so this must never run there. Kept out of line so
        /// System.Management is not touched before the platform check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadDiskModelAndInterface(string driveLetter, out string diskModel, out string diskInterface)
        {
            #region
            diskModel = string.Empty;
            diskInterface = string.Empty;

            string partitionQuery = $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{driveLetter}'}} WHERE AssocClass = Win32_LogicalDiskToPartition";
            using (var partitionSearcher = new ManagementObjectSearcher(partitionQuery))
            using (ManagementObjectCollection partitions = partitionSearcher.Get())
            {
                foreach (ManagementBaseObject partition in partitions)
                {
                    using (partition)
                    {
                        string diskQuery = $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                        using (var diskSearcher = new ManagementObjectSearcher(diskQuery))
                        using (ManagementObjectCollection disks = diskSearcher.Get())
                        {
                            foreach (ManagementBaseObject disk in disks)
                            {
                                using (disk)
                                {
                                    if (diskModel.Length == 0)
                                    {
                                        diskModel = (disk["Model"] as string ?? string.Empty).Trim();
                                        diskInterface = (disk["InterfaceType"] as string ?? string.Empty).Trim();
                                    }
                                }
                            }
                        }
                    }

                    if (diskModel.Length > 0)
                        break;
                }
            }
            #endregion
        }

        private static long QueryRecycleBinSize(string rootPath)
        {
            #region
            if (IntPtr.Size == 8)
            {
                var info = new SHQUERYRBINFO64 { cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO64)) };
                return SHQueryRecycleBin64(rootPath, ref info) == S_OK ? info.i64Size : 0;
            }
            else
            {
                var info = new SHQUERYRBINFO32 { cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO32)) };
                return SHQueryRecycleBin32(rootPath, ref info) == S_OK ? info.i64Size : 0;
            }
            #endregion
        }

        private static bool IsReadOnlyWindowsVolume(string rootPath)
        {
            #region
            if (!GetVolumeInformation(rootPath, null, 0, out _, out _, out uint fileSystemFlags, null, 0))
                return false;

            return (fileSystemFlags & FILE_READ_ONLY_VOLUME) != 0;
            #endregion
        }

        /// <summary>
        /// Looks up the mount the root lies on and reads its "ro" option. False where there is no
        /// /proc/mounts.
        /// </summary>
        private static bool IsReadOnlyMount(string root)
        {
            #region
            FindMount(root, out _, out bool readOnly);
            return readOnly;
            #endregion
        }

        /// <summary>
        /// The mount point the path lies on (a mounted card, share or folder, or "/"), from
        /// /proc/mounts; null where there is none (Windows).
        /// </summary>
        public static string MountPointOf(string path)
        {
            #region
            FindMount(path, out string mountPoint, out _);
            return mountPoint;
            #endregion
        }

        /// <summary>
        /// The longest mount point that contains the path (a later line for the same point mounts
        /// over an earlier one) and its "ro" option; null and false where there is no /proc/mounts.
        /// </summary>
        private static void FindMount(string root, out string bestMountPoint, out bool readOnly)
        {
            #region
            bestMountPoint = null;
            readOnly = false;
            if (!File.Exists(LINUX_MOUNTS_FILE))
                return;

            foreach (string line in File.ReadLines(LINUX_MOUNTS_FILE))
            {
                string[] fields = line.Split(' ');
                if (fields.Length < 4)
                    continue;

                string mountPoint = DecodeMountField(fields[1]);
                bool containsRoot = mountPoint == "/"
                    || root == mountPoint
                    || root.StartsWith(mountPoint + "/", StringComparison.Ordinal);
                if (!containsRoot)
                    continue;

                if (bestMountPoint == null || mountPoint.Length >= bestMountPoint.Length)
                {
                    bestMountPoint = mountPoint;
                    readOnly = fields[3].Split(',').Contains("ro");
                }
            }
            #endregion
        }

        /// <summary>
        /// /proc/mounts writes space, tab, newline and backslash as octal escapes ("\040").
        /// </summary>
        private static string DecodeMountField(string field)
        {
            #region
            if (field.IndexOf('\\') < 0)
                return field;

            var decoded = new StringBuilder(field.Length);
            for (int index = 0; index < field.Length; index++)
            {
                if (field[index] == '\\' && IsOctalDigits(field, index + 1))
                {
                    decoded.Append((char)Convert.ToInt32(field.Substring(index + 1, 3), 8));
                    index += 3;
                }
                else
                {
                    decoded.Append(field[index]);
                }
            }
            return decoded.ToString();
            #endregion
        }

        private static bool IsOctalDigits(string text, int start)
        {
            if (start + 3 > text.Length)
                return false;

            for (int index = start; index < start + 3; index++)
                if (text[index] < '0' || text[index] > '7')
                    return false;

            return true;
        }

        /// <summary>
        /// Windows: opens \\.\E:, locks the volume (retrying while files are being closed),
        /// dismounts it, allows media removal and ejects. Closing the handle releases the lock.
        /// </summary>
        private bool EjectVolume(out string message)
        {
            #region
            uint access = StorageType == DriveType.CDRom ? GENERIC_READ : GENERIC_READ | GENERIC_WRITE;
            using (SafeFileHandle volume = CreateFile($@"\\.\{DriveLetter}", access, FILE_SHARE_READ | FILE_SHARE_WRITE,
                IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
            {
                if (volume.IsInvalid)
                {
                    message = $"{DriveLetter} could not be opened: {LastWin32ErrorMessage()}";
                    return false;
                }

                bool locked = false;
                for (int attempt = 0; attempt < LOCK_VOLUME_RETRIES && !locked; attempt++)
                {
                    locked = DeviceIoControl(volume, FSCTL_LOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero);
                    if (!locked)
                        Thread.Sleep(LOCK_VOLUME_RETRY_DELAY_MILLISECONDS);
                }
                if (!locked)
                {
                    message = $"{VolumeName} ({DriveLetter}) is in use and cannot be ejected: {LastWin32ErrorMessage()}";
                    return false;
                }

                if (!DeviceIoControl(volume, FSCTL_DISMOUNT_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero))
                {
                    message = $"{VolumeName} ({DriveLetter}) could not be dismounted: {LastWin32ErrorMessage()}";
                    return false;
                }

                byte preventMediaRemoval = 0;
                if (!DeviceIoControl(volume, IOCTL_STORAGE_MEDIA_REMOVAL, ref preventMediaRemoval, 1, IntPtr.Zero, 0, out _, IntPtr.Zero))
                {
                    message = $"{VolumeName} ({DriveLetter}) does not allow media removal: {LastWin32ErrorMessage()}";
                    return false;
                }

                if (!DeviceIoControl(volume, IOCTL_STORAGE_EJECT_MEDIA, IntPtr.Zero, 0, IntPtr.Zero, 0, out _, IntPtr.Zero))
                {
                    message = $"{VolumeName} ({DriveLetter}) was dismounted but could not be ejected: {LastWin32ErrorMessage()}";
                    return false;
                }
            }

            message = $"{VolumeName} ({DriveLetter}) can be removed safely.";
            return true;
            #endregion
        }

        private static string LastWin32ErrorMessage()
        {
            return new Win32Exception(Marshal.GetLastWin32Error()).Message;
        }

        #endregion
    }
}
