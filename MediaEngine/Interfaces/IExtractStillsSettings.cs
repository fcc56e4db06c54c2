/*
 * Settings for extracting stills: resolution, format, number of stills and offset.
 */
namespace MediaEngine.Interfaces {
    public interface IExtractStillsSettings {

        int Resolution { get; set; }

        string Format { get; set; }

        int NumberOfStills { get; set; }

        int Offset { get; set; }
    }
}
