/*
 * Holds a clip's camera details and controls their JSON form. Each property has a JSON name and a
 * ShouldSerialize method that Json.NET calls to decide whether to write it. Strings are omitted
 * when null or empty, and most numbers when zero or below. Shutter angle and tint instead use
 * double.MinValue, set by the constructor, as the unset marker, so a real angle of 0 or a tint of
 * 0 or below is still written.
 */
using MediaEngine.Interfaces;
using Newtonsoft.Json;

namespace MediaEngine.Reports {
    public class CameraMetaData:ICameraMetaData {

        [JsonProperty( "cameraName" )]
        public string CameraName { get; set; }
        public bool ShouldSerializeCameraName() { return !string.IsNullOrEmpty( CameraName ); }

        [JsonProperty( "cameraSerial" )]
        public string CameraSerialNumber { get; set; }
        public bool ShouldSerializeCameraSerialNumber() { return !string.IsNullOrEmpty( CameraSerialNumber ); }

        [JsonProperty( "cameraFirmwareVersion" )]
        public string FirmwareVersion { get; set; }
        public bool ShouldSerializeFirmwareVersion() { return !string.IsNullOrEmpty( FirmwareVersion ); }

        [JsonProperty( "cameraFirmwareRevision" )]
        public string FirmwareRevision { get; set; }
        public bool ShouldSerializeFirmwareRevision() { return !string.IsNullOrEmpty( FirmwareRevision ); }

        [JsonProperty( "lensInfo" )]
        public string LensInformation { get; set; }
        public bool ShouldSerializeLensInformation() { return !string.IsNullOrEmpty( LensInformation ); }

        [JsonProperty( "lensSerial" )]
        public string LensSerialNumber { get; set; }
        public bool ShouldSerializeLensSerialNumber() { return !string.IsNullOrEmpty( LensSerialNumber ); }

        [JsonProperty( "timecodeStart" )]
        public string TimeCodeStart { get; set; }
        public bool ShouldSerializeTimeCodeStart() { return !string.IsNullOrEmpty( TimeCodeStart ); }

        [JsonProperty( "sensorFPS" )]
        public double SensorFPS { get; set; }
        /// <summary>
        /// Like the other numeric fields apart from shutter angle and tint, a value of 0 counts as
        /// unset and is omitted.
        /// </summary>
        public bool ShouldSerializeSensorFPS() { return SensorFPS > 0; }

        [JsonProperty( "shutterSpeed" )]
        public double ShutterSpeed { get; set; }
        public bool ShouldSerializeShutterSpeed() { return ShutterSpeed > 0; }

        [JsonProperty( "shutterAngle" )]
        public double ShutterAngle { get; set; }
        /// <summary>
        /// Uses &gt;= 0 so that a 0-degree angle is written. Only the constructor's double.MinValue
        /// or another negative value hides it.
        /// </summary>
        public bool ShouldSerializeShutterAngle() { return ShutterAngle >= 0; }

        [JsonProperty( "whiteBalance" )]
        public long WhiteBalance { get; set; }
        public bool ShouldSerializeWhiteBalance() { return WhiteBalance > 0; }

        [JsonProperty( "iso" )]
        public long ISO { get; set; }
        public bool ShouldSerializeISO() { return ISO > 0; }

        [JsonProperty( "tint" )]
        public double Tint { get; set; }
        /// <summary>
        /// Only the exact double.MinValue marker hides tint, so negative tints are written.
        /// </summary>
        public bool ShouldSerializeTint() { return Tint > double.MinValue; }

        [JsonProperty( "scene" )]
        public long Scene { get; set; }
        public bool ShouldSerializeScene() { return Scene > 0; }

        [JsonProperty( "take" )]
        public long Take { get; set; }
        public bool ShouldSerializeTake() { return Take > 0; }

        /// <summary>
        /// Starting these two at double.MinValue keeps them out of the JSON until a mapping stores
        /// a real value. The other numbers start at 0, which their checks already treat as unset.
        /// </summary>
        public CameraMetaData() {

            ShutterAngle = double.MinValue;
            Tint = double.MinValue;
        }
    }
}
