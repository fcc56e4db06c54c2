/*
 * Plain settable implementation of IExtractStillsSettings; every value starts at its default of
 * zero or null.
 */
using MediaEngine.Interfaces;

namespace MediaEngine.MediaProcessing {

    public class ExtractStillsSettings:IExtractStillsSettings {

        public int Resolution { get; set; }
        public string Format { get; set; }
        public int NumberOfStills { get; set; }
        public int Offset { get; set; }
    }
}
