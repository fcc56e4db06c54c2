using BrateNix;
using ConnectServer;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.Filter;
using MediaEngine;
using MediaEngine.API;
using MediaEngine.Codecs.MetaDataMapping;
using MediaEngine.Interfaces;
using MediaEngine.MediaProcessing;
using MediaEngine.Reports;
using Microsoft.Win32;
using Resources;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtendedClasses;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Clip indexing, and stills and metadata from the media engine stand-in, which the provider
    /// starts from beside the application on the port of the setting MediaEngine/Port.
    /// </summary>
    public class MediaEngineTests : IDisposable
    {
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";

        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "MediaEngineTests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_StillsFolder = Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, Constants.MEDIAENGINE_STILLS);
        private readonly IMediaEngine m_Engine;

        public MediaEngineTests()
        {
            Directory.CreateDirectory(m_Folder);
            Registry.SetValue(HedgeKey, "MediaEnginePort", ConnectApiServer.FreePort(), RegistryValueKind.DWord);
            // A provider afresh, as at program start.
            typeof(MediaEngineProvider).GetField("m_EngineProvider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            m_Engine = MediaEngineProvider.Instance;
        }

        public void Dispose()
        {
            m_Engine.QuitMediaEngine();
            m_Engine.RemoveStills();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Hedge"))
            {
                key.DeleteValue("MediaEnginePort", false);
            }
            Directory.Delete(m_Folder, true);
        }

        private string Write(string relativePath, int size)
        {
            string path = Path.Combine(m_Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>
        /// Starts extracting and collects the Replace events until count have come.
        /// </summary>
        private List<NotifyCollectionChangedEventArgs> ExtractStills(Dictionary<Guid, string> clips, AsyncObservableCollection<IThumbnail> stills, int count)
        {
            var replaced = new List<NotifyCollectionChangedEventArgs>();
            stills.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Replace)
                {
                    lock (replaced) replaced.Add(e);
                }
            };
            m_Engine.ExtractStills(new ExtractStillsSettings { Resolution = 64, Format = "jpg", NumberOfStills = 3, Offset = 5 }, clips, stills);

            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 30000 && replaced.Count < count)
            {
                Thread.Sleep(50);
            }
            lock (replaced) return replaced.ToList();
        }

        [Fact]
        public async Task IndexMediaGivesOneClipPerRecording()
        {
            string r3d = Write(@"A001_C002_0101AB.RDC/A001_C002_0101AB_001.R3D", 30);
            Write(@"A001_C002_0101AB.RDC/A001_C002_0101AB_002.R3D", 20);
            Write(@"A001_C002_0101AB.RDC/A001_C002_0101AB_P.mov", 5);
            string frames = Path.Combine(m_Folder, "A002C001_140324_R2EC");
            Write(@"A002C001_140324_R2EC/A002C001_140324_R2EC.0000001.ari", 7);
            Write(@"A002C001_140324_R2EC/A002C001_140324_R2EC.0000002.ari", 7);
            string braw = Write("B001_0001.braw", 11);
            string mov = Write("C001.mov", 12);
            string mp4 = Write("D001.mp4", 13);
            Write("E001.mkv", 14);
            Write(@".Trash/F001.mov", 15);
            IFilterRule[] noMkv = { new FilterRuleExtension { ComparisonType = FilterRuleComparisonType.NOT_EQUALS, Extensions = new[] { ".mkv" } } };

            List<IClip> clips = await m_Engine.IndexMedia(new[] { m_Folder }, new IBlackList[] { new FolderName(".Trash") }, noMkv, CancellationToken.None);

            Assert.Equal(
                new[] { "A001_C002_0101AB|" + r3d + "|50", "B001_0001|" + braw + "|11", "C001|" + mov + "|12", "D001|" + mp4 + "|13" },
                clips.Where(clip => clip.ClipName != "A002C001_140324_R2EC").Select(clip => clip.ClipName + "|" + clip.FileName + "|" + clip.Size).OrderBy(clip => clip));
            IClip arri = Assert.Single(clips, clip => clip.ClipName == "A002C001_140324_R2EC");
            Assert.Equal(14, arri.Size);
            Assert.Equal(frames, arri.PathToProcess);
        }

        [Fact]
        public void ExtractStillsStartsTheEngineAndFillsTheStillsClipByClip()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var clips = new Dictionary<Guid, string> { { first, Write("A001.mov", 10) }, { second, Write("A002.mov", 10) } };
            var stills = new AsyncObservableCollection<IThumbnail>();

            List<NotifyCollectionChangedEventArgs> replaced = ExtractStills(clips, stills, 2);

            Assert.Equal(InitializationState.Initialized, m_Engine.InitializationState);
            Assert.Equal(new[] { 0, 3 }, replaced.Select(e => e.NewStartingIndex));
            Assert.All(replaced, e => Assert.Equal(3, (e.NewItems[0] as IList<Thumbnail>).Count));
            Assert.Equal(6, stills.Count);
            for (int i = 0; i < stills.Count; i++)
            {
                string file = new Uri(((Thumbnail)stills[i]).uri).LocalPath;
                Assert.True(File.Exists(file));
                Assert.Equal((i < 3 ? first : second).ToString().ToUpper() + "-" + (i % 3 + 1) + ".jpg", Path.GetFileName(file));
            }

            m_Engine.RemoveStills();
            Assert.Empty(Directory.GetFileSystemEntries(m_StillsFolder));

            var engine = (Process)typeof(MediaEngineProvider).GetField("m_MediaEngineProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Engine);
            m_Engine.QuitMediaEngine();
            Assert.True(engine.WaitForExit(5000));
        }

        [Fact]
        public void StillsOfAClipAfterOneWithoutStillsKeepTheirOwnBlock()
        {
            Guid missing = Guid.NewGuid(), present = Guid.NewGuid();
            var clips = new Dictionary<Guid, string> { { missing, Path.Combine(m_Folder, "gone.mov") }, { present, Write("A002.mov", 10) } };
            var stills = new AsyncObservableCollection<IThumbnail>();

            NotifyCollectionChangedEventArgs replaced = Assert.Single(ExtractStills(clips, stills, 1));

            Assert.Equal(3, replaced.NewStartingIndex);
            Assert.All(stills.Take(3), still => Assert.IsType<PlaceHolder>(still));
            Assert.All(stills.Skip(3), still => Assert.StartsWith(present.ToString().ToUpper(), Path.GetFileName(((Thumbnail)still).uri)));
        }

        [Fact]
        public async Task ExtractMetaDataReadsTheClipAndTheCodecMapsIt()
        {
            string file = Write("A003.mov", 42);
            Clip clip = (Clip)Assert.Single(await m_Engine.IndexMedia(new[] { file }, new IBlackList[0], null, CancellationToken.None));

            Assert.True(await m_Engine.IsMediaEngineRunning());
            MediaEngineMetaData metaData = await m_Engine.ExtractMetaData(clip.PathToProcess);
            clip = clip.IndexedCodec.MapMetaData(metaData, clip);

            Assert.Equal("MOV", clip.Kind);
            Assert.Equal(42L, Convert.ToInt64(clip.ExtendedMetadata["file_size"]));
            Assert.Equal(File.GetLastWriteTimeUtc(file), metaData.acquisitionTimestamp.ToUniversalTime(), TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void ArriProResSensorRateKeepsItsFractionAndABadShutterAngleFallsBack()
        {
            var metaData = new MediaEngineMetaData();
            metaData.additionalMetaData["com.arri.camera.SensorFps"] = 23976L;
            metaData.additionalMetaData["com.arri.camera.ShutterAngle"] = "172.8";

            Clip clip = new Arri_Mov_ProRes_MetaDataMapping().MapMetaData(metaData, new Clip());

            Assert.Equal(23.976, clip.CameraMetaData.SensorFPS, 3);
            Assert.Equal(double.MinValue, clip.CameraMetaData.ShutterAngle);
        }

        [Fact]
        public void AnEngineThatEndsWithoutAStartMarkerFailsTheStartInsteadOfWaitingForever()
        {
            // The runtime refuses the option and ends each engine before it prints anything.
            Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", "--no-such-option");
            try
            {
                Task<bool> running = Task.Run(() => m_Engine.IsMediaEngineRunning());

                Assert.True(running.Wait(TimeSpan.FromSeconds(60)));
                Assert.False(running.Result);
                Assert.Equal(InitializationState.Failed, m_Engine.InitializationState);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", null);
            }
        }
    }
}
