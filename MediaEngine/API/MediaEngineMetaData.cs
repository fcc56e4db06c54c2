/*
 * Defines the plain data shapes exchanged with the media engine: a metadata record with nested
 * rational values, stream lists, container details and a free-form key/value dictionary; a status
 * holder; the request and result shapes for still extraction; and three time bases for a
 * still-extraction plan. The metadata and stills-input types create their nested objects up front,
 * so a new instance can be filled or read without null checks on those members. Each time base
 * computes its positions in its constructor and turns them into text in ToString: as percentages,
 * as seconds, or as a single frame count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MediaEngine.Interfaces;

namespace MediaEngine.API {
    #region MediaEngineMetaData * Input to Legacy

    public class MediaEngineMetaData {
        public string format { get; set; }
        public long bitRate { get; set; }
        public Duration duration { get; set; }
        public Starttime startTime { get; set; }
        public Timecode Timecode { get; set; }
        public DateTime acquisitionTimestamp { get; set; }
        public List<Videostream> videoStreams { get; set; }
        public List<Audiostream> audioStreams { get; set; }
        public Containerinfo containerInfo { get; set; }
        /// <summary>
        /// Holds extra key/value pairs. The codec-specific mappings look up camera fields here by
        /// exact key, and this same dictionary is then assigned to the report clip as its extended
        /// metadata.
        /// </summary>
        public Dictionary<string,object> additionalMetaData { get; set; }
        /// <summary>
        /// Every nested object and collection is created here, so mapping code can read duration,
        /// the stream lists or additionalMetaData straight away. Only format stays null, and
        /// acquisitionTimestamp keeps DateTime's default.
        /// </summary>
        public MediaEngineMetaData() {
            duration = new Duration();
            startTime = new Starttime();
            Timecode = new Timecode();
            videoStreams = new List<Videostream>();
            audioStreams = new List<Audiostream>();
            containerInfo = new Containerinfo();
            additionalMetaData =
                new Dictionary<string,object>();
        }
    }

    /// <summary>
    /// A rational value stored as a numerator and denominator together with a double form.
    /// Starttime, Timebase, Framerate and Sar repeat the same three-field shape.
    /// </summary>
    public class Duration
    {
        public int numerator { get; set; }
        public int denominator { get; set; }
        public double value { get; set; }
    }

    public class Starttime
    {
        public int numerator { get; set; }
        public int denominator { get; set; }
        public double value { get; set; }
    }

    public class Timecode
    {
        public int ticks { get; set; }
        public Framerate frameRate { get; set; }
        public bool dropFrame { get; set; }
        public string value { get; set; }
    }

    public class Containerinfo
    {
        public string containerType { get; set; }
        public string containerRoot { get; set; }
        public string containerRole { get; set; }
    }


    public class Videostream
    {
        public int index { get; set; }
        public string fourCC { get; set; }
        public Timebase timeBase { get; set; }
        public Starttime startTime { get; set; }
        public Duration duration { get; set; }
        public long bitRate { get; set; }
        public string codec { get; set; }
        public Framerate frameRate { get; set; }
        public Sar sar { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string pixelFormat { get; set; }
        public string scanType { get; set; }
        public string colorMatrix { get; set; }
        public string colorRange { get; set; }
        public string colorPrimaries { get; set; }
        public string transferCharacteristics { get; set; }
    }

    public class Timebase
    {
        public int numerator { get; set; }
        public int denominator { get; set; }
        public double value { get; set; }
    }

    public class Framerate
    {
        public int numerator { get; set; }
        public int denominator { get; set; }
        public double value { get; set; }
    }

    public class Sar
    {
        public int numerator { get; set; }
        public int denominator { get; set; }
        public double value { get; set; }
    }    
    
    public class Audiostream
    {
        public int index { get; set; }
        public string fourCC { get; set; }
        public Timebase timeBase { get; set; }
        public Starttime startTime { get; set; }
        public Duration duration { get; set; }
        public long bitRate { get; set; }
        public string codec { get; set; }
        public int sampleRate { get; set; }
        public string layout { get; set; }
    }

    #endregion

    #region MediaEngineStatus

    public class MediaEngineStatus {

        public string status;
    }
    #endregion

    #region MediaEngineStillsInput

    public class MediaEngineStills
    {
        public List<Thumbnail> thumbnails { get; set; }
    }

    /// <summary>
    /// One extracted still. PlaceHolder below implements the same IThumbnail with no members, so a
    /// list typed by the interface can hold either kind.
    /// </summary>
    public class Thumbnail:IThumbnail
    {
        public string uri { get; set; }
        public string mimeType { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public bool stitched { get; set; }
    }

    public class PlaceHolder:IThumbnail { }

    /// <summary>
    /// Both parts are created by property initializers, so input.uri or output.size can be set on a
    /// new instance without allocating Input or Output first.
    /// </summary>
    public class MediaEngineStillsInput
    {
        public Input input { get; set; } = new Input();
        public Output output { get; set; } = new Output();
    }

    public class Input
    {
        public string uri { get; set; }
        public string time { get; set; }
        /// <summary>
        /// Nullable, so a request can leave the frame count out entirely rather than asking for
        /// zero.
        /// </summary>
        public int? frames { get; set; }
    }

    public class Output
    {
        public int size { get; set; }
        public string format { get; set; }
        public string uri { get; set; }
        public string filename { get; set; }
    }

    #endregion

    #region MediaEngineStillsInput.Input.TimeBase

    /// <summary>
    /// Positions of stills as whole percentages of a clip's length.
    /// </summary>
    public class PercentageTimeBase:ITimeBase {

        public int[] Positions;

        /// <summary>
        /// Joins the positions with "%," and appends a final "%", so {10,30,50} becomes
        /// "10%,30%,50%".
        /// </summary>
        public override string ToString() { return string.Join( "%," ,Positions)+"%"; }

        public PercentageTimeBase(int[] positions) {
            Positions = positions;
        }

        /// <summary>
        /// Spreads numberOfStills positions evenly from offset to 100-offset using integer
        /// arithmetic.
        /// </summary>
        public PercentageTimeBase(int numberOfStills,int offset) {

            // Zero stills still yields three default positions: start, middle and end.
            if(numberOfStills==0) {

                Positions = new int[] { 0,50,100 };
                return;
            }

            Positions = new int[numberOfStills];

            // A single still always goes to the midpoint, and offset is ignored.
            if(numberOfStills==1) {

                Positions[0] = 50;
                return;
            }

            // The first and last positions are set first because the step for the inner positions
            // is derived from them.
            Positions[0] = offset;
            Positions[numberOfStills-1] = 100-offset;

            if(numberOfStills>2) {

                int inBetweenCount = numberOfStills-2;
                // Integer division truncates the step. With 5 stills and offset 10 the ends are 10
                // and 90, the step is 80/4 = 20, and the result is 10,30,50,70,90. With 4 stills
                // the step is 80/3 = 26, giving 10,36,62,90, so the last gap can be wider than the
                // others.
                int positionStep = (Positions[numberOfStills - 1]-Positions[0])/( inBetweenCount+1 );

                for(int i = 1;i<=inBetweenCount;i++) {
                    Positions[i] = Positions[0]+(positionStep*i);
                }
            }
        }
    }

    /// <summary>
    /// Positions of stills as seconds from the clip's start.
    /// </summary>
    public class SecondsTimeBase:ITimeBase {

        public double[] Seconds;

        /// <summary>
        /// Two decimals, formatted with the invariant culture.
        /// </summary>
        public override string ToString() { return string.Join( "," ,Array.ConvertAll( Seconds,(s) => { return s.ToString( "0.00" ,CultureInfo.InvariantCulture ); } )); }

        /// <summary>
        /// Spreads numberOfStills positions evenly between offset and duration-offset. For example,
        /// offset 2, duration 10 and 5 stills give a step of (10-4)/4 = 1.5 and positions 2, 3.5,
        /// 5, 6.5 and 8.
        /// </summary>
        public SecondsTimeBase(int offset,double duration,int numberOfStills) {
            Seconds = new double[numberOfStills];

            Seconds[0] = offset;
            Seconds[numberOfStills-1] = duration-offset;

            double stepDuration = (duration-(offset*2))/( numberOfStills-1 );

            // The loop also rewrites the last element with offset plus (n-1) steps, which equals
            // duration-offset apart from floating-point rounding.
            for(int i = 1;i<numberOfStills;i++) {
                Seconds[i] = offset + ( i*stepDuration );
            }
        }

        /// <summary>
        /// Single-position form: one still at offset seconds.
        /// </summary>
        public SecondsTimeBase(int offset) {
            Seconds = new double[1];
            Seconds[0] = offset;
        }
    }

    /// <summary>
    /// Selects stills by a frame count; ToString gives just the integer.
    /// </summary>
    public class FramesTimeBase:ITimeBase {
        public int Frames;

        public override string ToString() { return Frames.ToString(); }

        public FramesTimeBase(int frames) {
            this.Frames = frames;
        }
    }

    #endregion
}
