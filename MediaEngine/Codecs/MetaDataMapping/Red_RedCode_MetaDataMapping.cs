/*
 * Maps REDCODE clip metadata, keyed by snake_case names such as camera_model and iso, onto the
 * clip's camera details. It then gives the clip the dictionary it read as its extended metadata.
 * MetaDataMappings selects this mapping when Kind is REDCODE and Codec is R3D, and null metadata
 * leaves the clip unchanged.
 */
using System.Collections.Generic;
using MediaEngine.API;
using MediaEngine.Interfaces;
using MediaEngine.Reports;

namespace MediaEngine.Codecs.MetaDataMapping {
    public class Red_RedCode_MetaDataMapping:MetaDataMappingBase {

        public override Clip MapMetaData(MediaEngineMetaData metaData,Clip clip) {

            if(metaData!=null) {
                Dictionary<string,object> additionalMetadata = metaData.additionalMetaData;

                ICameraMetaData cameraMetaData = clip.CameraMetaData;

                cameraMetaData.CameraName = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"camera_model"));
                // The serial number comes from camera_pin.
                cameraMetaData.CameraSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"camera_pin"));
                cameraMetaData.FirmwareVersion = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"camera_firmware_version"));
                cameraMetaData.FirmwareRevision = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"camera_firmware_revision"));
                cameraMetaData.LensInformation = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"lens_name"));

                cameraMetaData.TimeCodeStart = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"start_absolute_timecode"));
                cameraMetaData.ShutterSpeed = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetadata,"shutter_fractions"));
                // Passes double.MinValue, which CameraMetaData uses as its unset shutter angle.
                // Because an angle of 0 is still serialized, 0 could not mark a missing value.
                cameraMetaData.ShutterAngle = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetadata,"shutter_degrees"),
                    double.MinValue);
                cameraMetaData.WhiteBalance = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetadata,"white_balance_kelvin"));
                cameraMetaData.ISO = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetadata,"iso"));
                // Tint uses the same double.MinValue marker, so a tint of zero or below stays in
                // the report.
                cameraMetaData.Tint = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetadata,"white_balance_tint"),
                    double.MinValue);
                clip.ExtendedMetadata = additionalMetadata;
            }

            return clip;
        }
    }
}
