/*
 * Tests the rules the engine's jobs rely on, each on small fixed inputs: project lookup and its
 * defaults, trend scheduling, item-id splitting, description reading from the source CSV, demo and
 * refused licences, and which remote exporters get queued. Tests that need files build them
 * through TestProject, and the FTP test reuses helpers from EngineJobTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnoza.Base;
using Velnoza.QuickLoop;
using Velnoza.QuickLoop.Exporters;
using Velnoza.QuickLoop.Licensing;
using Xunit;

namespace VelnozaQuickLoop.Tests
{
    /// <summary>
    /// The rules the engine's jobs rest on.
    /// </summary>
    public class EngineRuleTests
    {
        [Fact]
        public void ProjectLookupReadsTheInstancesSettingsWithTheToolsDefaults()
        {
            // A null value makes TestProject leave the attribute out, so these checks see the
            // lookup's own defaults, for example 1 thread and a 60000 timeout.
            var project = new TestProject(new Dictionary<string, string>
            {
                ["Threads"] = null, ["Timeout"] = null, ["DefaultOpcClientSettings"] = null, ["OneXmlFilePerSampling"] = null,
                ["StartFileNameWithProjectName"] = null, ["ExportSQLConnectionString"] = null, ["ExportXMLSubRoot"] = "",
                ["StartSamplingAt"] = "06:30:00", ["Offset"] = "00:05:00",
            }, new[] { new[] { "Ch1.Dev1.Energy", "UserDefined" }, new[] { "*.*.Energy", "Filter" }, new[] { "Ch2.Dev1.Energy", "MatchedByFilter" } });
            var projectFile = project.Load();

            Assert.Equal("Meters", projectFile.ProjectName);
            Assert.Equal(Path.Combine(project.Folder, "Meters.xml"), projectFile.ProjectFilePath);
            Assert.Equal(Path.Combine(project.Folder, "mbus.csv"), projectFile.SourceFile);
            Assert.Equal(1, projectFile.Threads);
            Assert.Equal(60000, projectFile.ReadTimeout());
            // With DefaultOpcClientSettings absent, automatic subscriptions come out disabled.
            Assert.True(projectFile.DisableAutomaticSubscriptions());
            Assert.False(projectFile.DisableAsynchronousReads());
            Assert.True(projectFile.OneXmlFilePerSampling);
            Assert.True(projectFile.StartFileNameWithProjectName());
            Assert.Null(projectFile.ExportSQLConnectionString);
            Assert.False(projectFile.UseXmlSubRoot);
            Assert.Equal("{4}={5}", projectFile.GetAttribute("ExportConsoleFormat"));
            // "06:30:00" becomes today plus 6.5 hours.
            Assert.Equal(DateTime.Today.AddHours(6.5), projectFile.StartSamplingAt());
            // Offset gives zero for 1 and the configured 5 minutes for 3.
            Assert.Equal(TimeSpan.Zero, projectFile.Offset(1));
            Assert.Equal(TimeSpan.FromMinutes(5), projectFile.Offset(3));
            var summary = projectFile.GetSolutionSummary();
            // Three entries give 2 tags, because the "Filter" pattern *.*.Energy is not counted
            // while the entry it matched is counted.
            Assert.Equal(new[] { 1, 2, 1 }, new[] { summary.OpcServers, summary.Tags, summary.Projects });
        }

        [Fact]
        public void ProjectLookupRejectsWhatItCannotFind()
        {
            // Lookup follows RegXml.xml to the solution Demo.qls and then to the instance. An
            // unknown instance name, or either file missing, gives ArgumentException.
            var project = new TestProject();
            Assert.Throws<ArgumentException>(() => project.Load("Other"));
            File.Delete(Path.Combine(project.Folder, "Demo.qls"));
            Assert.Throws<ArgumentException>(() => project.Load());
            File.Delete(Path.Combine(project.Folder, "System", "RegXml.xml"));
            Assert.Throws<ArgumentException>(() => project.Load());
        }

        [Fact]
        public void TrendTypesScheduleOnThePeriodGridOrFromTheStartTime()
        {
            // Now is 10:00:07 and the period is 10 s.
            var now = new DateTime(2026, 5, 1, 10, 0, 7);
            var startAt = new DateTime(2026, 5, 1, 12, 0, 0);
            var offset = TimeSpan.FromSeconds(2);
            var grid = new TrendObject("Ch1.Dev1.Energy", "0", "00.00:00:10");
            var gridWithOffset = new TrendObject("Ch1.Dev1.Energy", "2", "00.00:00:10");
            var fromStart = new TrendObject("Ch1.Dev1.Energy", "1", "00.00:00:10");
            var fromStartWithOffset = new TrendObject("Ch1.Dev1.Energy", "3", "00.00:00:10");

            Assert.True(grid.IsActive);
            // Type "0" snaps to the next 10 s grid point, 10:00:10. Type "2" adds the 2 s offset,
            // giving 10:00:12.
            Assert.True(grid.CalculateFirstSampleTimestamp(now, startAt, TimeSpan.Zero));
            Assert.Equal(now.Date.AddHours(10).AddSeconds(10), grid.NextSampleTimestamp);
            gridWithOffset.CalculateFirstSampleTimestamp(now, startAt, offset);
            Assert.Equal(now.Date.AddHours(10).AddSeconds(12), gridWithOffset.NextSampleTimestamp);
            fromStart.CalculateFirstSampleTimestamp(now, startAt, TimeSpan.Zero);
            // Types "1" and "3" start at startAt, 12:00:00, or 12:00:02 with the offset, and each
            // next sample adds one period, giving 12:00:12.
            Assert.Equal(startAt, fromStart.NextSampleTimestamp);
            fromStartWithOffset.CalculateFirstSampleTimestamp(now, startAt, offset);
            Assert.Equal(startAt + offset, fromStartWithOffset.NextSampleTimestamp);
            fromStartWithOffset.CalculateNextSampleTimestamp();
            Assert.Equal(startAt + offset + TimeSpan.FromSeconds(10), fromStartWithOffset.NextSampleTimestamp);

            // A start time one hour before now makes the calculation return false and leaves the
            // trend inactive.
            Assert.False(fromStart.CalculateFirstSampleTimestamp(now, now.AddHours(-1), TimeSpan.Zero));
            Assert.False(fromStart.IsActive);
            Assert.Equal("Ch1", fromStart.ChannelName);
            // The helper's "00:00:10" and this test's "00.00:00:10" both parse, while text like
            // this throws FormatException or a subtype.
            Assert.ThrowsAny<FormatException>(() => new TrendObject("Ch1.Dev1.Energy", "0", "every minute"));
        }

        [Fact]
        public void ItemIdsSplitIntoChannelGroupDeviceAndTag()
        {
            // An underscore in the middle part splits it into group and device. Without one, Group
            // is an empty string.
            var grouped = new ItemIDParser("Ch1.G1_Dev2.Temp");
            Assert.Equal(new[] { "Ch1", "G1", "Dev2", "Temp" }, new[] { grouped.Channel, grouped.Group, grouped.Device, grouped.Tag });
            var plain = new ItemIDParser("Ch1.Dev1.Energy");
            Assert.Equal(new[] { "Ch1", "", "Dev1", "Energy" }, new[] { plain.Channel, plain.Group, plain.Device, plain.Tag });
        }

        [Fact]
        public void SourceFileDescriptionsAreKeyedByItemId()
        {
            // The quoted description keeps its comma. The extra "x" column is ignored, and the
            // two-field "[Tag],short" row adds nothing, which leaves 2 entries.
            var descriptions = new MeterBusConfigurationReader().ReadItemIdDescriptionDictionary(new StringReader(
                "[Root],,,,,\n[Channel],Ch1,,,,\n[Device],Ch1,,Dev1,,\n[Tag],Ch1,,Dev1,Energy,\"Heat energy, kWh\",x\n[Group],Ch1,G1,,,\n[Tag],Ch1,G1,Dev2,Temp,Flow\n[Tag],short"));

            Assert.Equal(2, descriptions.Count);
            // Group tags are keyed as Channel.Group_Device.Tag.
            Assert.Equal("Heat energy, kWh", descriptions["Ch1.Dev1.Energy"]);
            Assert.Equal("Flow", descriptions["Ch1.G1_Dev2.Temp"]);
        }

        [Fact]
        public void DemoModeAllowsOneServerOneProjectAndTwoTagsWhileARefusedLicenceAllowsNothing()
        {
            var project = new TestProject();
            // With no licence file, demo mode allows 24 hours of runtime, 1 server, 2 tags and 1
            // project.
            var licence = new LicenseViewModel();
            Assert.True(licence.IsDemoModeActive);
            Assert.Equal(TimeSpan.FromHours(24), licence.License.MaxAllowedRuntime);
            Assert.True(licence.CheckLicense(new SolutionSummary(1, 2, 1), false));
            Assert.Equal(LicenseStatus.Demo, licence.LicenseStatus);
            Assert.False(licence.CheckLicense(new SolutionSummary(1, 3, 1), false));
            // Usage is shown as used over allowed, so 3 tags against 2 reads "3 / 2".
            Assert.Equal("3 / 2", licence.SolutionValidation.TagUsageDisplayText);
            Assert.False(licence.SolutionValidation.IsTagUsageValid);

            // Once a refused License.lic exists, even zero usage fails, and demo mode ends with
            // error 9001.
            project.Write("System/License.lic", "licence");
            Assert.False(licence.CheckLicense(new SolutionSummary(0, 0, 0), false));
            Assert.False(licence.IsDemoModeActive);
            Assert.Equal(LicenseStatus.Invalid, licence.LicenseStatus);
            Assert.Equal(9001, licence.License.LastError.ErrorNumber);
        }

        [Fact]
        public void RemoteExportQueuesOnlyEnabledFtpExportersAndKeepsAFileWhoseUploadFailed()
        {
            var root = new TestProject().Folder;
            Directory.CreateDirectory(Path.Combine(root, "source"));
            Directory.CreateDirectory(Path.Combine(root, "storage"));
            File.WriteAllText(Path.Combine(root, "source", "values.txt"), "1");
            // Nothing listens on the free port, so the upload fails. The times 23:59 and 00:01
            // both fall within the next day.
            var exporter = EngineJobTests.FtpExporter($"ftp://127.0.0.1:{EngineJobTests.FreePort()}/", root, "23:59", "00:01");
            // The XElement copy keeps the later SetAttributeValue from disabling this first
            // project's exporter.
            var enabled = new RemoteExportEngine(new TestProject(remoteExporter: new System.Xml.Linq.XElement(exporter)).Load());
            enabled.InitializeExporters();
            exporter.SetAttributeValue("Enabled", "false");
            var disabled = new RemoteExportEngine(new TestProject(remoteExporter: exporter).Load());
            disabled.InitializeExporters();

            Assert.Empty(disabled.Exporters);
            Assert.Equal(2, enabled.QueuedTimestamps.Count());
            Assert.True(enabled.QueuedTimestamps.All(t => t > DateTime.Now && t < DateTime.Now.AddDays(1)));

            // A time one day ahead makes every queued time due. After the failed upload,
            // values.txt stays in source and both times are queued again.
            EngineJobTests.CaptureConsole(() => enabled.RunDue(DateTime.Now.AddDays(1)));
            Assert.True(File.Exists(Path.Combine(root, "source", "values.txt")));
            Assert.Equal(2, enabled.QueuedTimestamps.Count());
        }
    }
}
