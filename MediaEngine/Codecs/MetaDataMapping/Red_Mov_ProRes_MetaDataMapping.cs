/*
 * Maps RED camera fields, stored under com.red.camera.* keys in a MOV ProRes file's additional
 * metadata, onto the clip's camera details, and reports whether an input carries any such key. For
 * MOV/ProRes clips, MetaDataMappings calls MatchesOnAdditionalMetadata before MapMetaData, so this
 * mapping runs only when at least one of those keys is present. String, double and long targets
 * are all converted through MapParameter.
 */
using System.Collections.Generic;
using System.Linq;
using MediaEngine.API;
using MediaEngine.Interfaces;
using MediaEngine.Reports;

namespace MediaEngine.Codecs.MetaDataMapping {
    public class Red_Mov_ProRes_MetaDataMapping:MetaDataMappingBase {
        public override Clip MapMetaData(MediaEngineMetaData metaData,Clip clip) {
            if(metaData!=null) {
                Dictionary<string,object> additionalMetadata = metaData.additionalMetaData;

                ICameraMetaData cameraMetaData = clip.CameraMetaData;

                cameraMetaData.CameraName = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.CameraModelName"));
                cameraMetaData.CameraSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.CameraSerialNumber"));
                cameraMetaData.FirmwareVersion = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.FirmwareReleaseName"));
                cameraMetaData.LensInformation = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.LensName"));

                cameraMetaData.TimeCodeStart = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.AbsoluteTimecode"));
                cameraMetaData.ShutterSpeed = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.ShutterSpeed"));
                cameraMetaData.WhiteBalance = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.Kelvin"));
                cameraMetaData.ISO = MapParameter<long>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.ISO"));
                // double.MinValue is passed as the second argument because CameraMetaData treats
                // that exact value as an unset tint and leaves it out of the JSON. A real tint of
                // 0 or below is still written.
                cameraMetaData.Tint = MapParameter<double>(GetValueFromAdditionalMetaData(ref additionalMetadata, "com.red.camera.Tint"),
                    double.MinValue);

                // The local was passed by ref to each lookup, so this gives the clip whatever
                // dictionary the lookups left in it.
                clip.ExtendedMetadata = additionalMetadata;
            }
            return clip;
        }

        public override bool MatchesOnAdditionalMetadata(MediaEngineMetaData metaData) {
            // True only when the dictionary is non-null, non-empty and holds at least one of the
            // nine keys. A null metaData or dictionary makes the lifted comparison false, which
            // short-circuits before ContainsKey is reached.
            return metaData?.additionalMetaData?.Count>0&&new string[] {
                "com.red.camera.CameraModelName",
                    "com.red.camera.CameraSerialNumber",
                    "com.red.camera.FirmwareReleaseName",
                    "com.red.camera.ShutterSpeed",
                    "com.red.camera.Kelvin",
                    "com.red.camera.ISO",
                    "com.red.camera.Tint",
                    "com.red.camera.LensName",
                    "com.red.camera.AbsoluteTimecode"
            }.Any(metaDataField => metaData.additionalMetaData.ContainsKey(metaDataField));
        }
    }
}
