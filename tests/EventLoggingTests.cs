using EventLogging;
using EventLogging.Interfaces;
using EventLogging.Interfaces.MixPanelMessages;
using IBusinessLogic.Entities.Nodes;
using Microsoft.Win32;
using Mixpanel;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class EventLoggingTests
    {
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";

        /// <summary>
        /// Runs the action and returns the events the Mixpanel client was given meanwhile, with their properties.
        /// Reading the MixPanel identifier stores a new one when there is none; that one is removed again.
        /// </summary>
        private static List<Tuple<string, IDictionary<string, object>>> Track(Action action)
        {
            bool hadIdentifier = Registry.GetValue(HedgeKey, "MixPanelIdentifier", null) != null;
            var tracked = new List<Tuple<string, IDictionary<string, object>>>();
            Action<MixpanelClient, string, object> handler = (client, name, properties) => tracked.Add(Tuple.Create(name, (IDictionary<string, object>)properties));
            MixpanelClient.Tracked += handler;
            try
            {
                action();
            }
            finally
            {
                MixpanelClient.Tracked -= handler;
                if (!hadIdentifier)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Hedge"))
                    {
                        key.DeleteValue("MixPanelIdentifier", false);
                    }
                }
            }
            return tracked;
        }

        #region Job: a disk is reported

        [Fact]
        public void DiskAddedGoesToTheClientUnderItsMixPanelNames()
        {
            var mountedAt = new DateTime(2024, 5, 1, 10, 30, 0);

            var tracked = Track(() => EventLogsProvider.Instance.DiskAdded(new DiskInformation
            {
                Allowed = true,
                AvailableDiskSpace = 1000d,
                DiskSize = 4000d,
                MountedAt = mountedAt,
                DeviceName = "E:\\",
                Title = "CARD_A",
                RootFilePath = "E:\\",
                Hidden = false,
                ProtocolName = "USB",
                VolumeKind = "exFAT",
                ModelName = "Reader"
            }));

            var diskAdded = Assert.Single(tracked);
            Assert.Equal("DiskAdded", diskAdded.Item1);
            var properties = diskAdded.Item2;
            Assert.Equal(true, properties["DiskAdded_allowed"]);
            Assert.Equal(4000d, properties["DiskAdded_diskSize"]);
            Assert.Equal(1000d, properties["DiskAdded_availableDiskSpace"]);
            Assert.Equal(mountedAt, properties["DiskAdded_mountedAt"]);
            Assert.Equal("CARD_A", properties["DiskAdded_title"]);
            Assert.Equal("E:\\", properties["DiskAdded_rootFilePath"]);
            Assert.Equal("USB", properties["DiskAdded_protocolName"]);
            Assert.Equal("exFAT", properties["DiskAdded_volumeKind"]);
            Assert.Equal("Reader", properties["DiskAdded_modelName"]);

            // The message base and the super properties go along with every event.
            Assert.Equal("Release", properties["Build Type"]);
            Assert.Equal("win", properties["Mixpanel Library"]);
            Assert.Equal("Release", properties["Release Type"]);
            string distinctId = Assert.IsType<string>(properties["Distinct ID"]);
            Assert.NotEmpty(distinctId);
            Assert.DoesNotContain("-", distinctId);
            Assert.Equal(distinctId.ToUpper(), distinctId);
            Assert.True(properties.ContainsKey("Plan"));
        }

        [Fact]
        public void DiskRemovedSendsTitleAndRootPath()
        {
            var tracked = Track(() => EventLogsProvider.Instance.DiskRemoved(new DiskInformation { Title = "CARD_A", RootFilePath = "E:\\" }));

            var diskRemoved = Assert.Single(tracked);
            Assert.Equal("DiskRemoved", diskRemoved.Item1);
            Assert.Equal("CARD_A", diskRemoved.Item2["DiskRemoved_title"]);
            Assert.Equal("E:\\", diskRemoved.Item2["DiskRemoved_rootFilePath"]);
        }

        [Fact]
        public void AMessageThatCannotBeBuiltIsDroppedWithoutThrowing()
        {
            var tracked = Track(() => EventLogsProvider.Instance.DiskAdded(null));

            Assert.Empty(tracked);
        }

        #endregion

        #region Copy completed and its states

        [Fact]
        public void SettingTheFinalStateOfACopySendsItOnce()
        {
            var information = new FileCopyInformation(
                "CARD_A", new DriveExtendedInformation("exFAT", "Reader", "USB"),
                "BACKUP", new DriveExtendedInformation("NTFS", "Disk", "SCSI"),
                new[] { true, false, true }, "Preset", new Dictionary<string, string>(), false, CheckpointMode.Write);
            information.AddCopiedFile(".MOV", 300);
            information.AddCopiedFile(".wav", 20);
            information.AddCopiedFile(".mov", 100);
            information.AddSkippedFile(50);
            information.AddFailedFile(".xml");
            information.AddFailedFile(".xml");

            var tracked = Track(() =>
            {
                information.FinalState = JobStatus.CompletedWithWarnings.ToString();
                information.FinalState = JobStatus.Completed.ToString();
            });

            var copy = Assert.Single(tracked);
            Assert.Equal("CopyOperationCompleted", copy.Item1);
            var properties = copy.Item2;
            Assert.Equal("Warnings", properties["State"]);
            Assert.Equal(420L, properties["Bytes Copied"]);
            Assert.Equal(50L, properties["Bytes Skipped"]);
            Assert.Equal(6, properties["File Amount"]);
            Assert.Equal(1, properties["Files Skipped"]);
            Assert.Equal(".MOV, .wav", properties["File Extensions"]);
            Assert.Equal(".xml (2)", properties["Failed Files"]);
            Assert.Equal("File Filter, Folder Format", properties["Organize Values"]);
            Assert.Equal("Reader", properties["Source Model Name"]);
            Assert.Equal("USB", properties["Source Protocol Name"]);
            Assert.Equal("exFAT", properties["Source FS"]);
            Assert.Equal("Disk", properties["Destination Model Name"]);
            Assert.Equal("SCSI", properties["Destination Protocol Name"]);
            Assert.Equal("NTFS", properties["Destination FS"]);
            Assert.Equal(JobStatus.Completed.ToString(), information.FinalState);
        }

        [Theory]
        [InlineData("INDEXING", "Preparing")]
        [InlineData("QUEUED", "Waiting")]
        [InlineData("PROCESSING", "Copying")]
        [InlineData("PAUSED", "Copying")]
        [InlineData("CANCELED", "Canceled")]
        [InlineData("FAILED", "Failed")]
        [InlineData("SUCCEEDED", "Success")]
        [InlineData("COMPLETED_WITH_WARNINGS", "Warnings")]
        [InlineData("succeeded", "Success")]
        [InlineData("FINISHING", "unknow state")]
        public void CopyStatesMapToTheirReportLabels(string state, string label)
        {
            Assert.Equal(label, CopyOperationCompleted.ConvertState(state));
        }

        [Theory]
        [InlineData(JobStatus.Indexing, "Preparing")]
        [InlineData(JobStatus.None, "Waiting")]
        [InlineData(JobStatus.Executing, "Copying")]
        [InlineData(JobStatus.Cancelled, "Canceled")]
        [InlineData(JobStatus.Error, "Failed")]
        [InlineData(JobStatus.Finished, "Success")]
        [InlineData(JobStatus.CompletedWithWarnings, "Warnings")]
        [InlineData(JobStatus.CompletedLimited, "unknow state")]
        public void JobStatusesAsTheJobsWriteThemMapToTheirReportLabels(JobStatus status, string label)
        {
            Assert.Equal(label, CopyOperationCompleted.ConvertState(status.ToString()));
        }

        [Fact]
        public void ANullStateThrows()
        {
            Assert.Throws<NullReferenceException>(() => CopyOperationCompleted.ConvertState(null));
        }

        #endregion

        #region Verification and repair

        [Fact]
        public void RepairIsNeededForMismatchesAndFinishedOnceEachHasAnOutcome()
        {
            var information = new VerificationAndRepairInformation();
            information.AddVerificationSucces();
            information.AddMissingFile();
            information.AddUncheckedFile(2);
            Assert.False(information.RepairNeeded);
            Assert.True(information.RepairFinished);

            information.AddVerificationFailure(Tuple.Create(".mov", 100L));
            information.AddVerificationFailure(Tuple.Create(".MOV", 50L));
            Assert.True(information.RepairNeeded);
            Assert.False(information.RepairFinished);

            information.AddRepairedFile();
            Assert.False(information.RepairFinished);
            information.AddRepairFailure();
            Assert.True(information.RepairFinished);
        }

        [Fact]
        public void SettingTheFinalStateOfAVerificationSendsItsCountsOnce()
        {
            var information = new VerificationAndRepairInformation { Started = new DateTime(2024, 5, 1, 11, 0, 0) };
            information.AddVerificationSucces();
            information.AddVerificationSucces();
            information.AddMissingFile();
            information.AddUncheckedFile(3);
            information.AddVerificationFailure(Tuple.Create(".mov", 100L));
            information.AddVerificationFailure(Tuple.Create(".MOV", 50L));
            information.AddRepairedFile();
            information.AddRepairFailure();
            information.VerificationFinished = true;

            var tracked = Track(() =>
            {
                information.FinalState = JobStatus.Cancelled.ToString();
                information.FinalState = JobStatus.Finished.ToString();
            });

            var verification = Assert.Single(tracked);
            Assert.Equal("DestinationVerifyAndRepair", verification.Item1);
            var properties = verification.Item2;
            Assert.Equal(8, properties["1 - Amount of Files"]);
            Assert.Equal(3, properties["2 - Amount of Unchecked Files"]);
            Assert.Equal(2, properties["3 - Amount of Verified Files"]);
            Assert.Equal(1, properties["4 - Amount of Missing Files"]);
            Assert.Equal(2, properties["5 - Amount of Failed Verification"]);
            Assert.Equal(1, properties["6 - Amount of Repaired Files"]);
            Assert.Equal(1, properties["7 - Amount of Not Repaired Files"]);
            Assert.Equal(".mov (2 files, 150 bytes)", properties["8 - Failed Verification Description"]);
            Assert.Equal(new DateTime(2024, 5, 1, 11, 0, 0), properties["Started At"]);
            Assert.Equal("Canceled", properties["Final State"]);
        }

        #endregion

        #region Plan and release type

        [Theory]
        [InlineData(LicenseState.Trial, "Trial")]
        [InlineData(LicenseState.TrialExpired, "Trial expired")]
        [InlineData(LicenseState.Licensed, "Licensed")]
        [InlineData(LicenseState.LicenseExpired, "License expired")]
        [InlineData(LicenseState.Unknown, "unknown plan")]
        public void LicenseStatesMapToTheirPlan(LicenseState state, string plan)
        {
            Assert.Equal(plan, EventSuperProperties.ConvertLicenseState(state));
        }

        [Theory]
        [InlineData(ReleaseTypeEnum.Alpha, "Alpha")]
        [InlineData(ReleaseTypeEnum.BETA, "Beta")]
        [InlineData(ReleaseTypeEnum.Official, "Release")]
        [InlineData((ReleaseTypeEnum)7, "unknown release type")]
        public void ReleaseTypesMapToTheirName(ReleaseTypeEnum releaseType, string name)
        {
            Assert.Equal(name, EventSuperProperties.ConvertReleaseType(releaseType));
        }

        #endregion
    }
}
