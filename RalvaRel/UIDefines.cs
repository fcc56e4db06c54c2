/*
 * Gives windows shared images and brushes looked up by resource key in the application's
 * resources, plus an icon choice for a source node. Every getter calls FindResource again on each
 * read and casts with as, so a resource of another type comes back as null, while a missing key
 * makes FindResource throw. The image getters and the Grey5 brush dereference Application.Current
 * directly; the other brushes use ?. and return null when there is no current application.
 * DetermineDiskImage, which TransferEntity uses for its row icon, picks an image by node type and
 * hands disks to GetDiskImageForDisk.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IBusinessLogic.Entities.Nodes;
using Utilities.UserInterface;

namespace RalvaRel
{
    /// <summary>
    /// Contains classes shared between multiple windows
    /// </summary>
    public static class UIDefines
    {
        // Images
        public static BitmapImage AppIcon { get { return Application.Current.FindResource("ImageHedgeLogo") as BitmapImage; } }
        /// <summary>
        /// No image is cached, so a resource replaced under the same key is returned on the next
        /// read.
        /// </summary>
        public static BitmapImage AppIconPro { get { return Application.Current.FindResource("ImageHedgeProLogo") as BitmapImage; } }
        public static BitmapImage AppIconProMini { get { return Application.Current.FindResource("ImageHedgeProLogoMini") as BitmapImage; } }
        public static BitmapImage BetaLabel { get { return Application.Current.FindResource("ImageBetaLabel") as BitmapImage; } }
        public static BitmapImage TransparentIcon { get { return Application.Current.FindResource("ImageTransparentLogo") as BitmapImage; } }
        public static BitmapImage ConnectIcon { get { return Application.Current.FindResource("ImageConnectLogo") as BitmapImage; } }
        public static BitmapImage GreyPin { get { return Application.Current.FindResource("ImagePinGrey") as BitmapImage; } }
        public static BitmapImage BluePin { get { return Application.Current.FindResource("ImagePinBlue") as BitmapImage; } }
        public static BitmapImage FileCollectionImage { get { return Application.Current.FindResource("ImageFileCollection") as BitmapImage; } }
        public static BitmapImage FolderCollectionImage { get { return Application.Current.FindResource("ImageFolderCollection") as BitmapImage; } }
        public static BitmapImage MixedCollectionImage { get { return Application.Current.FindResource("ImageMixedCollection") as BitmapImage; } }
        public static BitmapImage DiskImageDefault { get { return Application.Current.FindResource("ImageHdd") as BitmapImage; } }
        public static BitmapImage DiskImageNetwork { get { return Application.Current.FindResource("ImageNetworkHdd") as BitmapImage; } }
        public static BitmapImage DiskImageWindows { get { return Application.Current.FindResource("ImageWindowsHdd") as BitmapImage; } }
        public static BitmapImage FoolcatIcon { get { return Application.Current.FindResource("ImageFoolcatLogo") as BitmapImage; } }
        public static BitmapImage ScratchIcon { get { return Application.Current.FindResource("ImageScratchLogo") as BitmapImage; } }
        public static BitmapImage IconikIcon { get { return Application.Current.FindResource("ImageIconikLogo") as BitmapImage; } }
        public static BitmapImage ExplorerExtensionIcon { get { return Application.Current.FindResource("ImageExplorerExtensionLogo") as BitmapImage; } }

        // Colors
        /// <summary> corresponds to the black color in the color palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushBlack { get { return Application.Current?.FindResource("TSFUISolidColorBrushBlack") as SolidColorBrush; } }
        /// <summary> corresponds to the indigo blue color in the color palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushBlue1 { get { return Application.Current?.FindResource("TSFUISolidColorBrushBlue1") as SolidColorBrush; } }
        /// <summary> corresponds to the off-white background color of the hedge machine in the color palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushBlue2 { get { return Application.Current?.FindResource("TSFUISolidColorBrushBlue2") as SolidColorBrush; } }
        /// <summary> corresponds to the various green / success colors in the color palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushGreen { get { return Application.Current?.FindResource("TSFUISolidColorBrushGreen") as SolidColorBrush; }}
        /// <summary> corresponds to the file image background color. </summary>
        public static SolidColorBrush TSFUISolidColorBrushGrey1 { get { return Application.Current?.FindResource("TSFUISolidColorBrushGrey1") as SolidColorBrush; } }
        /// <summary> corresponds to the rating mouse-over background color. </summary>
        public static SolidColorBrush TSFUISolidColorBrushGrey2 { get { return Application.Current?.FindResource("TSFUISolidColorBrushGrey2") as SolidColorBrush; } }
        /// <summary> corresponds to the swatch background color. </summary>
        public static SolidColorBrush TSFUISolidColorBrushGrey3 { get { return Application.Current?.FindResource("TSFUISolidColorBrushGrey3") as SolidColorBrush; } }
        /// <summary> corresponds to the medium-dark Grey color in the palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushGrey5 { get { return Application.Current.FindResource("TSFUISolidColorBrushGrey5") as SolidColorBrush; } }
        /// <summary> corresponds to the alert light text Red color in the palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushRed { get { return Application.Current?.FindResource("TSFUISolidColorBrushRed") as SolidColorBrush; } }
        /// <summary> corresponds to the color white in the palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushWhite { get { return Application.Current?.FindResource("TSFUISolidColorBrushWhite") as SolidColorBrush; } }
        /// <summary> corresponds to the color Transparent in the palette. </summary>
        public static SolidColorBrush TSFUISolidColorBrushTransparant { get { return Application.Current?.FindResource("TSFUISolidColorBrushTransparant") as SolidColorBrush; } }

        /// <summary>
        /// Extension on INode. A disk gets a drive-based icon, a folder or file gets the icon for
        /// its first path, and each of the three collection types gets its shared image from above.
        /// Any other node type returns null, so callers must accept a missing image.
        /// </summary>
        public static BitmapImage DetermineDiskImage(this INode node)
        {
            BitmapImage img = null;

            switch (node.NodeType)
            {
                case NodeType.DISK:
                    // node.Drive is read only for DISK nodes.
                    img = GetDiskImageForDisk(node.Drive);
                    break;
                case NodeType.FOLDER:
                    // Needs at least one path; only the first one decides the icon, even when
                    // there are several.
                    img = IconHelper.GetIconForFolder(node.Paths[0]);
                    break;
                case NodeType.FILE:
                    // As with folders, the first path alone decides the icon.
                    img = IconHelper.GetIconForFile(node.Paths[0]);
                    break;
                case NodeType.FILECOLLECTION:
                    img = FileCollectionImage;
                    break;
                case NodeType.FOLDERCOLLECTION:
                    img = FolderCollectionImage;
                    break;
                case NodeType.MIXEDCOLLECTION:
                    img = MixedCollectionImage;
                    break;
                // Unlisted node types leave img null.
                default:
                    break;
            }

            return img;
        }

        /// <summary>
        /// Network drives get the fixed network image without asking for a drive icon. Other drives
        /// first try the icon read by drive letter. If that is null, drives flagged IsWindowsDrive
        /// fall back to the Windows disk image and all others to the default disk image. For
        /// example, a local non-Windows drive with no readable icon ends up with the default image.
        /// </summary>
        public static BitmapImage GetDiskImageForDisk(Drive drive)
        {
            BitmapImage img;

            // Whether storage is networked is decided by the drive's StorageType value, not by its
            // letter.
            if (drive.StorageType == DriveType.Network)
            {
                img = DiskImageNetwork;
            }
            else
            {
                // A null result here is covered by the fallbacks below.
                img = IconHelper.GetIconFromDisk(drive.DriveLetter);
                
                if (img == null)
                {
                    if (drive.IsWindowsDrive)
                    {
                        img = DiskImageWindows;
                    }
                    else
                    {
                        img = DiskImageDefault;
                    }
                }
            }

            return img;
        }
    }
}
