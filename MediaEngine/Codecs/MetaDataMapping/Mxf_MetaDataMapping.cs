/*
 * Fills a clip's camera details from MXF additional metadata: camera name from the company and
 * product names, plus serial number, firmware version and start timecode. It then sets the clip's
 * extended metadata to the dictionary it read from. Null metadata leaves the clip unchanged.
 */
using System.Collections.Generic;
using MediaEngine.API;
using MediaEngine.Interfaces;
using MediaEngine.Reports;

namespace MediaEngine.Codecs.MetaDataMapping {
    public class Mxf_MetaDataMapping:MetaDataMappingBase {
        public override Clip MapMetaData(MediaEngineMetaData metaData,Clip clip) {
            if(metaData!=null) {
                Dictionary<string,object> additionalMetadata = metaData.additionalMetaData;

                ICameraMetaData cameraMetaData = clip.CameraMetaData;

                // Joins company and product with a space and trims the result, so no stray space
                // remains when only one is present. string.Format writes a null argument as empty.
                cameraMetaData.CameraName = MapParameter<string>(string.Format("{0} {1}",GetValueFromAdditionalMetaData(ref additionalMetadata,"company_name"),
                    GetValueFromAdditionalMetaData(ref additionalMetadata,"product_name")).Trim());
                cameraMetaData.CameraSerialNumber = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"product_uid"));
                cameraMetaData.FirmwareVersion = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"product_version"));
                cameraMetaData.TimeCodeStart = MapParameter<string>(GetValueFromAdditionalMetaData(ref additionalMetadata,"timecode"));

                clip.ExtendedMetadata = additionalMetadata;
            }

            return clip;
        }
    }
}
