/*
 * Chooses the camera-specific metadata mapping for a clip after the base mapping has run. The
 * clip's Kind and Codec, compared case-insensitively, select the RED, ARRIRAW, Blackmagic RAW or
 * MXF mapping. A MOV/ProRes clip is instead offered first to the RED ProRes mapping and then to
 * the ARRI one, and each is applied only if its MatchesOnAdditionalMetadata accepts the input.
 * Whichever mapping ran, the clip ends up with the input's additional metadata dictionary as its
 * extended metadata.
 */
using System;
using MediaEngine.API;
using MediaEngine.Reports;

namespace MediaEngine.Codecs.MetaDataMapping {
    public class MetaDataMappings:MetaDataMappingBase {

        public override Clip MapMetaData(MediaEngineMetaData metaData,Clip clip) {
            // Runs first so that the Kind and Codec it leaves on the clip can choose the branch
            // below.
            clip = base.MapMetaData(metaData,clip);

            // If either Kind or Codec is null, no camera-specific mapping runs.
            if(clip.Kind!=null&&clip.Codec!=null) {
                if(clip.Kind.Equals("REDCODE",StringComparison.InvariantCultureIgnoreCase)
                    &&clip.Codec.Equals("R3D",StringComparison.InvariantCultureIgnoreCase)) {

                    clip = new Red_RedCode_MetaDataMapping().MapMetaData(metaData,clip);
                } else if(clip.Kind.Equals("ARRIRAW",StringComparison.InvariantCultureIgnoreCase)
                    &&clip.Codec.Equals("ARRIRAW",StringComparison.InvariantCultureIgnoreCase)) {

                    clip = new ArriRaw_MetaDataMapping().MapMetaData(metaData,clip);
                } else if(clip.Kind.Equals("BRAW",StringComparison.InvariantCultureIgnoreCase)
                    &&clip.Codec.Equals("BRAW",StringComparison.InvariantCultureIgnoreCase)) {

                    clip = new BlackMagicRaw_MetaDataMapping().MapMetaData(metaData,clip);
                } else if(clip.Kind.Equals("MOV",StringComparison.InvariantCultureIgnoreCase)
                    &&clip.Codec.Equals("PRORES",StringComparison.InvariantCultureIgnoreCase)) {
                    //check for red
                    MetaDataMappingBase extension = new Red_Mov_ProRes_MetaDataMapping();
                    if(extension.MatchesOnAdditionalMetadata(metaData)) {
                        clip = extension.MapMetaData(metaData,clip);
                    } else {
                        //check for arri
                        extension = new Arri_Mov_ProRes_MetaDataMapping();
                        if(extension.MatchesOnAdditionalMetadata(metaData)) {
                            clip = extension.MapMetaData(metaData,clip);
                        }
                    }
                } else if(clip.Kind.Equals("MXF",StringComparison.InvariantCultureIgnoreCase)) {

                    clip = new Mxf_MetaDataMapping().MapMetaData(metaData,clip);
                }
            }

            // Replaces any extended metadata set by the chosen mapping with the input's
            // dictionary. When metaData is null, the clip keeps what it had.
            if(metaData!=null) {
                clip.ExtendedMetadata = metaData.additionalMetaData;
            }

            return clip;
        }
    }
}
