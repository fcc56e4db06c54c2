using FenleNex.Win.SharedDependencies.MHL;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using FenleNex.Win.SharedDependencies.MHL.XML;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using Legacy = FenleNex.Win.SharedDependencies.MHL.Legacy;

namespace Tests
{
    public class MhlTests : IDisposable
    {
        // Canonical (big-endian) xxHash64 of the contents below, as ASC MHL records xxh64 and as
        // xxhsum prints it.
        private const string ClipOne = "clip one", ClipOneXxh64 = "c45255cd6a16e42c";
        private const string ClipTwo = "clip two", ClipTwoXxh64 = "6c97bbc34a342be6";
        private const string ClipOneChanged = "clip one, changed", ClipOneChangedXxh64 = "97591f5f33f0bbfc";
        private const string Sound = "sound", SoundXxh64 = "381b96c7a2ec1dff";

        private static readonly XNamespace Asc = "urn:ASC:MHL:v2.0";
        private static readonly XNamespace AscDirectory = "urn:ASC:MHL:DIRECTORY:v2.0";

        private readonly string m_Root;

        public MhlTests()
        {
            m_Root = Path.Combine(Path.GetTempPath(), "MhlTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Root);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(m_Root, true);
            }
            catch (IOException)
            {
            }
        }

        #region Helpers

        private string WriteFile(string relativePath, string content, DateTime? lastWriteUtc = null)
        {
            string path = Path.Combine(m_Root, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            File.SetLastWriteTimeUtc(path, lastWriteUtc ?? DateTime.UtcNow.AddMinutes(-10));
            return path;
        }

        /// <summary>
        /// A file as the execution log hands it over after a copy that read, wrote and verified the
        /// same xxHash64.
        /// </summary>
        private static FileHashInfo Copied(string path, string xxh64, DateTime hashDate, bool withMd5AndSha1 = false)
        {
            var info = new FileInfo(path);
            return new FileHashInfo
            {
                Size = info.Length,
                FileNameSource = Path.Combine("/Volumes/CARD", info.Name),
                FileNameDestination = path,
                CreationDate = info.CreationTime,
                LastModificationDate = info.LastWriteTime,
                HashDate = hashDate,
                CopySourceHash = xxh64,
                VerificationSourceHash = xxh64,
                xxh64 = xxh64,
                md5 = withMd5AndSha1 ? Hex(MD5.Create(), path) : null,
                sha1 = withMd5AndSha1 ? Hex(SHA1.Create(), path) : null
            };
        }

        private static string Hex(HashAlgorithm algorithm, string path)
        {
            using (algorithm)
            {
                return BitConverter.ToString(algorithm.ComputeHash(File.ReadAllBytes(path))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private bool WriteGeneration(List<FileHashInfo> files, out string manifest, HashSet<string> scopes = null, string xsdLocation = null,
            Dictionary<string, string> sourceReview = null, Dictionary<string, Dictionary<string, string>> clipReview = null)
        {
            var controller = new MhlController(new CancellationTokenSource(), null, xsdLocation);
            return controller.CreateMHL(m_Root, new CreatorInfo("Hedge", "1.0", "HOST"), files, scopes ?? new HashSet<string>(), MhlProcess.COPY, new[] { ".*" },
                sourceReview, clipReview, out manifest);
        }

        /// <summary>
        /// Reads histories back as a transfer job does while indexing a source: one controller for the
        /// source root, each chain file queued, then finalized.
        /// </summary>
        private MhlController ReadBack(string xsdLocation, List<string> errors, params string[] chains)
        {
            var controller = new MhlController(new CancellationTokenSource(), m_Root, xsdLocation);
            bool finished = false;
            controller.ProgressChanged += (sender, totalManifests, manifest, fileCount, error, done) =>
            {
                if (error != null)
                {
                    errors?.Add(manifest);
                }
                finished |= done;
            };
            foreach (string chain in chains)
            {
                controller.ProcessMhlHistory(chain);
            }
            controller.FinalizeMhlProcessing();
            Assert.True(finished);
            return controller;
        }

        private Dictionary<string, IHashType> ReadBack()
        {
            return ReadBack(null, null, Chain(m_Root)).FileHashes;
        }

        private static string Chain(string folder)
        {
            return Path.Combine(folder, "ascmhl", "ascmhl_chain.xml");
        }

        private static List<XElement> ChainEntries(string folder)
        {
            return XDocument.Load(Chain(folder)).Root.Elements(AscDirectory + "hashlist").ToList();
        }

        #endregion

        #region Job: ASC MHL written after a copy and read back

        [Fact]
        public void CopyWritesAGenerationThatReadsBackWithEveryHashAndShowsAChangedFile()
        {
            string clip = WriteFile("A001/clip1.mov", ClipOne);
            string clip2 = WriteFile("A001/clip2.mov", ClipTwo);
            string sound = WriteFile("sound.wav", Sound);
            var files = new List<FileHashInfo>
            {
                Copied(clip, ClipOneXxh64, DateTime.Now, true),
                Copied(clip2, ClipTwoXxh64, DateTime.Now, true),
                Copied(sound, SoundXxh64, DateTime.Now, true)
            };

            Assert.True(WriteGeneration(files, out string manifest));

            Assert.Equal(Path.Combine(m_Root, "ascmhl"), Path.GetDirectoryName(manifest));
            Assert.StartsWith("0001_", Path.GetFileName(manifest));
            Assert.Equal(AscMhlHelper.Getc4ValueForfile(manifest), ChainEntries(m_Root).Single().Element(AscDirectory + "c4").Value);

            Dictionary<string, IHashType> hashes = ReadBack();
            Assert.Equal(new[] { clip, clip2, sound }.OrderBy(p => p), hashes.Keys.OrderBy(p => p));
            foreach (var file in files)
            {
                var hash = (HashType)hashes[file.FileNameDestination];
                Assert.Equal(file.xxh64, hash.xxh64.Value);
                Assert.Equal(file.md5, hash.md5.Value);
                Assert.Equal(file.sha1, hash.sha1.Value);
                Assert.Equal(file.Size.ToString(), hash.path.size);
                Assert.Equal(File.GetLastWriteTimeUtc(file.FileNameDestination), hash.path.lastmodificationdate.ToUniversalTime());
            }

            File.WriteAllText(clip, ClipOneChanged);
            var changed = (HashType)ReadBack()[clip];
            var unchanged = (HashType)ReadBack()[clip2];

            Assert.NotEqual(new FileInfo(clip).Length.ToString(), changed.path.size);
            Assert.NotEqual(File.GetLastWriteTimeUtc(clip), changed.path.lastmodificationdate.ToUniversalTime());
            Assert.NotEqual(Hex(MD5.Create(), clip), changed.md5.Value);
            Assert.Equal(new FileInfo(clip2).Length.ToString(), unchanged.path.size);
            Assert.Equal(Hex(MD5.Create(), clip2), unchanged.md5.Value);
        }

        #endregion

        #region Generations and the chain

        [Fact]
        public void SecondGenerationIsChainedAndItsNewerHashWinsWhateverKindItHas()
        {
            string clip = WriteFile("clip1.mov", ClipOne);
            Assert.True(WriteGeneration(new List<FileHashInfo> { Copied(clip, ClipOneXxh64, DateTime.Now.AddHours(-1)) }, out string first));

            // The file changed and was copied again with MD5 as the hash type.
            File.WriteAllText(clip, ClipOneChanged);
            var again = Copied(clip, null, DateTime.Now);
            again.md5 = Hex(MD5.Create(), clip);
            Assert.True(WriteGeneration(new List<FileHashInfo> { again }, out string second));

            Assert.StartsWith("0002_", Path.GetFileName(second));
            var entries = ChainEntries(m_Root);
            Assert.Equal(new[] { "1", "2" }, entries.Select(e => e.Attribute("sequencenr").Value));
            Assert.Equal(new[] { Path.GetFileName(first), Path.GetFileName(second) }, entries.Select(e => e.Element(AscDirectory + "path").Value));
            Assert.Equal(new[] { AscMhlHelper.Getc4ValueForfile(first), AscMhlHelper.Getc4ValueForfile(second) }, entries.Select(e => e.Element(AscDirectory + "c4").Value));

            var newest = (HashType)ReadBack()[clip];
            Assert.Equal(again.md5, newest.md5.Value);
            Assert.Null(newest.xxh64);

            // A chain entry whose manifest is gone is passed over.
            File.Delete(second);
            Assert.Equal(ClipOneXxh64, ((HashType)ReadBack()[clip]).xxh64.Value);
        }

        [Fact]
        public void ActionTellsOriginalVerifiedAndFailedFiles()
        {
            var original = Copied(WriteFile("original.mov", ClipOne), ClipOneXxh64, DateTime.Now);
            var verified = Copied(WriteFile("verified.mov", ClipTwo), ClipTwoXxh64, DateTime.Now);
            verified.HistorySourceHash = ClipTwoXxh64.ToUpperInvariant();
            var changedSinceHistory = Copied(WriteFile("changed.mov", ClipOneChanged), ClipOneChangedXxh64, DateTime.Now);
            changedSinceHistory.HistorySourceHash = ClipOneXxh64;
            var badCopy = Copied(WriteFile("badcopy.wav", Sound), SoundXxh64, DateTime.Now, true);
            badCopy.VerificationSourceHash = ClipOneXxh64;

            Assert.True(WriteGeneration(new List<FileHashInfo> { original, verified, changedSinceHistory, badCopy }, out string manifest));

            var hashes = XmlUtils.Load<HashListType>(manifest).hashes.Cast<HashType>().ToDictionary(h => h.path.Value);
            Assert.Equal(ActionAttributeType.original, hashes["original.mov"].xxh64.action);
            Assert.Equal(ActionAttributeType.verified, hashes["verified.mov"].xxh64.action);
            Assert.Equal(ActionAttributeType.failed, hashes["changed.mov"].xxh64.action);
            Assert.Equal(ActionAttributeType.failed, hashes["badcopy.wav"].xxh64.action);
            Assert.Equal(ActionAttributeType.original, hashes["badcopy.wav"].md5.action);
        }

        [Fact]
        public void ManifestRecordsTransferIgnorePatternsReviewsAndLeavesIgnoredFilesOut()
        {
            string clip = WriteFile("A001/clip1.mov", ClipOne);
            string sound = WriteFile("sound.wav", Sound);
            var files = new List<FileHashInfo>
            {
                Copied(clip, ClipOneXxh64, DateTime.Now),
                Copied(sound, SoundXxh64, DateTime.Now),
                Copied(WriteFile("A001/.DS_Store", "finder"), ClipTwoXxh64, DateTime.Now),
                Copied(WriteFile("old/ascmhl/0001_old.mhl", "<hashlist/>"), ClipTwoXxh64, DateTime.Now)
            };
            var sourceReview = new Dictionary<string, string> { { "Production", "Test" } };
            var clipReview = new Dictionary<string, Dictionary<string, string>>
            {
                { files[0].FileNameSource, new Dictionary<string, string> { { "Scene", "12" } } }
            };

            Assert.True(WriteGeneration(files, out string manifest, sourceReview: sourceReview, clipReview: clipReview));

            XElement hashlist = XDocument.Load(manifest).Root;
            Assert.Equal(Asc + "hashlist", hashlist.Name);
            Assert.Equal("2.0", hashlist.Attribute("version").Value);
            Assert.Equal("Hedge", hashlist.Element(Asc + "creatorinfo").Element(Asc + "tool").Value);
            Assert.Equal("1.0", hashlist.Element(Asc + "creatorinfo").Element(Asc + "tool").Attribute("version").Value);
            Assert.Equal("transfer", hashlist.Element(Asc + "processinfo").Element(Asc + "process").Value);
            Assert.Equal(new[] { ".DS_Store", "ascmhl", ".*" }, hashlist.Element(Asc + "processinfo").Element(Asc + "ignore").Elements(Asc + "pattern").Select(p => p.Value));

            var hashes = hashlist.Element(Asc + "hashes").Elements(Asc + "hash").ToList();
            Assert.Equal(new[] { "A001/clip1.mov", "sound.wav" }, hashes.Select(h => h.Element(Asc + "path").Value));
            Assert.Equal("12", hashes[0].Descendants().Single(d => d.Name.LocalName == "clipinfofield" && d.Attribute("name").Value == "Scene").Value);
            Assert.Null(hashes[1].Element(Asc + "metadata"));
            Assert.Equal("Test", hashlist.Descendants().Single(d => d.Name.LocalName == "sourceinfofield" && d.Attribute("name").Value == "Production").Value);

            Assert.Equal(AscDirectory + "ascmhldirectory", XDocument.Load(Chain(m_Root)).Root.Name);
        }

        #endregion

        #region Scopes

        [Fact]
        public void NestedScopesKeepTheirOwnHistoriesAndTheParentRefersToThem()
        {
            string sound = WriteFile("sound.wav", Sound);
            string clip = WriteFile("A001/clip1.mov", ClipOne);
            string nestedClip = WriteFile("A001/B/clip2.mov", ClipTwo);
            var files = new List<FileHashInfo>
            {
                Copied(sound, SoundXxh64, DateTime.Now),
                Copied(clip, ClipOneXxh64, DateTime.Now),
                Copied(nestedClip, ClipTwoXxh64, DateTime.Now)
            };
            // Scopes come in the form the source's controller found them; the parent may come last.
            var scopes = new HashSet<string> { "A001/B", "A001", "Missing" };

            Assert.True(WriteGeneration(files, out string manifest, scopes));

            string scopeA = Path.Combine(m_Root, "A001");
            string scopeB = Path.Combine(scopeA, "B");
            Assert.Equal(Path.Combine(m_Root, "ascmhl"), Path.GetDirectoryName(manifest));
            Assert.False(Directory.Exists(Path.Combine(m_Root, "Missing")));

            XElement root = XDocument.Load(manifest).Root;
            Assert.Equal(new[] { "sound.wav" }, root.Descendants(Asc + "hash").Select(h => h.Element(Asc + "path").Value));
            XElement reference = root.Descendants(Asc + "hashlistreference").Single();
            Assert.StartsWith("A001/ascmhl/0001_", reference.Element(Asc + "path").Value);
            Assert.Equal(ChainEntries(scopeA).Single().Element(AscDirectory + "c4").Value, reference.Element(Asc + "c4").Value);

            XElement nestedA = XDocument.Load(Path.Combine(scopeA, "ascmhl", ChainEntries(scopeA).Single().Element(AscDirectory + "path").Value)).Root;
            Assert.Equal(new[] { "clip1.mov" }, nestedA.Descendants(Asc + "hash").Select(h => h.Element(Asc + "path").Value));
            Assert.StartsWith("B/ascmhl/0001_", nestedA.Descendants(Asc + "hashlistreference").Single().Element(Asc + "path").Value);

            MhlController read = ReadBack(null, null, Chain(m_Root), Chain(scopeA), Chain(scopeB));
            Assert.Equal(new[] { "A001", Path.Combine("A001", "B") }, read.Scopes.OrderBy(s => s));
            Assert.Equal(new[] { sound, clip, nestedClip }.OrderBy(p => p), read.FileHashes.Keys.OrderBy(p => p));
        }

        #endregion

        #region Schema validation

        private const string ManifestSchema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:ASC:MHL:v2.0' elementFormDefault='qualified'>" +
            "<xs:element name='hashlist'><xs:complexType>" +
            "<xs:sequence><xs:any namespace='##any' processContents='skip' minOccurs='0' maxOccurs='unbounded'/></xs:sequence>" +
            "<xs:attribute name='version' type='xs:string' use='required'/>" +
            "</xs:complexType></xs:element></xs:schema>";

        private const string ChainSchema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:ASC:MHL:DIRECTORY:v2.0' elementFormDefault='qualified'>" +
            "<xs:element name='ascmhldirectory'><xs:complexType><xs:sequence>" +
            "<xs:element name='hashlist' minOccurs='0' maxOccurs='unbounded'><xs:complexType><xs:sequence>" +
            "<xs:element name='path' type='xs:string'/><xs:element name='c4' type='xs:string'/>" +
            "</xs:sequence><xs:attribute name='sequencenr' type='xs:integer' use='required'/></xs:complexType></xs:element>" +
            "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        private string WriteSchemas()
        {
            string xsd = Path.Combine(m_Root, "xsd");
            Directory.CreateDirectory(xsd);
            File.WriteAllText(Path.Combine(xsd, "ASCMHL.xsd"), ManifestSchema);
            File.WriteAllText(Path.Combine(xsd, "ASCMHLDirectory.xsd"), ChainSchema);
            return xsd;
        }

        [Fact]
        public void AManifestFailingTheSchemaIsReportedAndItsHashesAreNotTaken()
        {
            string xsd = WriteSchemas();
            string clip = WriteFile("media/clip1.mov", ClipOne);
            Assert.True(WriteGeneration(new List<FileHashInfo> { Copied(clip, ClipOneXxh64, DateTime.Now.AddHours(-1)) }, out string first, xsdLocation: xsd));
            string sound = WriteFile("media/sound.wav", Sound);
            Assert.True(WriteGeneration(new List<FileHashInfo> { Copied(sound, SoundXxh64, DateTime.Now) }, out string second, xsdLocation: xsd));

            var document = XDocument.Load(second);
            document.Root.SetAttributeValue("version", null);
            document.Save(second);

            var errors = new List<string>();
            MhlController read = ReadBack(xsd, errors, Chain(m_Root));

            Assert.Equal(new[] { second }, errors);
            Assert.Equal(new[] { clip }, read.FileHashes.Keys);
            Assert.Throws<System.Xml.XmlException>(() => XmlUtils.ValidateXmlFile(second, Path.Combine(xsd, "ASCMHL.xsd")));
        }

        [Fact]
        public void AChainFailingTheSchemaIsStartedAfresh()
        {
            string xsd = WriteSchemas();
            string clip = WriteFile("clip1.mov", ClipOne);
            var files = new List<FileHashInfo> { Copied(clip, ClipOneXxh64, DateTime.Now) };
            Assert.True(WriteGeneration(files, out _, xsdLocation: xsd));
            Assert.True(WriteGeneration(files, out _, xsdLocation: xsd));
            Assert.Equal(2, ChainEntries(m_Root).Count);

            var chain = XDocument.Load(Chain(m_Root));
            chain.Root.Elements(AscDirectory + "hashlist").First().Element(AscDirectory + "path").Remove();
            chain.Save(Chain(m_Root));

            Assert.True(WriteGeneration(files, out string third, xsdLocation: xsd));

            var entry = ChainEntries(m_Root).Single();
            Assert.Equal("1", entry.Attribute("sequencenr").Value);
            Assert.Equal(Path.GetFileName(third), entry.Element(AscDirectory + "path").Value);
        }

        #endregion

        #region Legacy MHL 1.1

        [Fact]
        public void LegacyListIsReadBackKeyedByFullPathWithHashesSizeAndDates()
        {
            string clip = WriteFile("A001/clip1.mov", ClipOne);
            var modified = File.GetLastWriteTimeUtc(clip);
            var list = new Legacy.MediaHashList();
            list.Creator.HostName = "HOST";
            list.Creator.Started = DateTime.UtcNow.AddMinutes(-1);
            list.Creator.Finished = DateTime.UtcNow;
            list.Hashes.Add(new Legacy.Hash
            {
                FileIncludingDirectoryPath = "A001/clip1.mov",
                Size = ClipOne.Length,
                LastModificationDate = modified,
                HashDate = DateTime.UtcNow,
                Xx64HashBE = ClipOneXxh64,
                Xx64Hash = "2ce4166acd5552c4",
                Md5Hash = Hex(MD5.Create(), clip)
            });
            string path = Path.Combine(m_Root, "list.mhl");
            XmlUtils.Save(list, path);

            XElement hash = XDocument.Load(path).Root.Element("hash");
            Assert.Equal("1.1", XDocument.Load(path).Root.Attribute("version").Value);
            Assert.Equal(ClipOneXxh64, hash.Element("xxhash64be").Value);
            Assert.Null(hash.Element("sha1"));

            var controller = new MhlController(new CancellationTokenSource(), m_Root);
            controller.ProcessSingleManifest(path);
            controller.FinalizeMhlProcessing();

            var read = (Legacy.Hash)controller.FileHashes[clip];
            Assert.Equal(ClipOneXxh64, read.Xx64HashBE);
            Assert.Equal("2ce4166acd5552c4", read.Xx64Hash);
            Assert.Equal(list.Hashes[0].Md5Hash, read.Md5Hash);
            Assert.Equal(ClipOne.Length, read.Size);
            Assert.Equal(modified, read.LastModificationDate.ToUniversalTime());
        }

        #endregion
    }
}
