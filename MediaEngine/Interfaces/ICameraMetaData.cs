/*
 * Camera and lens details attached to each clip. Codec mappings write these fields, and
 * CameraMetaData decides which of them appear in the report JSON.
 */
namespace MediaEngine.Interfaces {
    public interface ICameraMetaData {

        string CameraName { get; set; }

        string CameraSerialNumber { get; set; }

        string FirmwareVersion { get; set; }

        string FirmwareRevision { get; set; }

        string LensInformation { get; set; }

        string LensSerialNumber { get; set; }

        string TimeCodeStart { get; set; }

        double SensorFPS { get; set; }

        double ShutterSpeed { get; set; }

        double ShutterAngle { get; set; }

        /// <summary>
        /// Colour temperature in kelvin, as filled from the kelvin keys by the RED mappings.
        /// </summary>
        long WhiteBalance { get; set; }

        long ISO { get; set; }

        double Tint { get; set; }

        long Scene { get; set; }

        long Take { get; set; }
    }
}
