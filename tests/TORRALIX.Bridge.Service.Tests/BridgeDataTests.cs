/*
 * Tests the bridge service's data layer: copying model values into config objects, writing and
 * reading JSON settings files through SettingsWrapper, change notifications of the settings
 * object, and parsing of log entries. Tests that touch a settings file run inside
 * KeepingSettingsFile. It starts each one from a missing file and afterwards puts back what was
 * there, so the machine's real settings survive a run.
 */
using System.Text.Json.Nodes;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Logging;
using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Common;
using Microsoft.Extensions.Logging;
using Web.TORRALIX.Common.Logging;
using LogEntry = Application.TORRALIX.Bridge.Common.Logging.LogEntry;

namespace TORRALIX.Bridge.Service.Tests;

public class BridgeDataTests
{
    /// <summary>Runs <paramref name="action"/> and puts the settings file it may write back as it was.</summary>
    internal static void KeepingSettingsFile(string fileName, Action<string> action)
    {
        // The tests use the real settings folder of ApplicationSettingsService, not a temporary
        // one.
        var path = Path.Combine(ApplicationSettingsService._FULL_PATH, fileName);
        var existing = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            // Deleting first makes each test start as if nothing had been saved; File.Delete does
            // nothing when the file is absent.
            File.Delete(path);
            action(path);
        }
        finally
        {
            // A file that did not exist before is removed again, so a run leaves no new settings
            // behind.
            if (existing is null)
                File.Delete(path);
            else
                File.WriteAllText(path, existing);
        }
    }

    /// <summary>
    /// Each row fixes the codec string for one mix of inputs, encoder and compatibility mode; with
    /// NONE inputs the codec is none even though HEVC is chosen.
    /// </summary>
    [Theory]
    [InlineData(EInputsToEncode.TORRALIX_HIGH_BANDWIDTH, EOutputEncoderType.H264, false, "h264")]
    [InlineData(EInputsToEncode.ALL, EOutputEncoderType.HEVC10, false, "passthrough_hevc10")]
    [InlineData(EInputsToEncode.ALL, EOutputEncoderType.TORRALIX_HIGH_BANDWIDTH, true, "torralix")]
    [InlineData(EInputsToEncode.NONE, EOutputEncoderType.HEVC, true, "none")]
    [InlineData(EInputsToEncode.TORRALIX_HIGH_BANDWIDTH, EOutputEncoderType.HEVC, true, "hevc_aac")]
    public void ProxyHXRoot_DerivesCodecAndBitrateFromTheModel(EInputsToEncode inputs, EOutputEncoderType encoder, bool compatibility, string codec)
    {
        // Quality and SelectedGPU are the same in every row, so only the codec differs between
        // cases.
        var model = new HostModel { InputsToEncode = inputs, OutputEncoder = encoder, TORRALIX4CompatibilityMode = compatibility, Quality = 250, SelectedGPU = "GPU 1" };
        var proxyHX = new ProxyHXRoot();

        model.CopyTo(proxyHX);

        Assert.Equal(codec, proxyHX.Codec);
        Assert.Equal(2.5, proxyHX.Bitrate);
        Assert.Equal("GPU 1", proxyHX.SelectedGPU);
    }

    [Fact]
    public void CopyTo_RefusesTypesThatShareNoDataInterface()
    {
        // Assert.Throws accepts only the exact Exception type, not a subclass, so CopyTo must
        // throw the base type when the two objects share no data interface.
        Assert.Throws<Exception>(() => new ProxyHXRoot().CopyTo(new BridgeLaunchConfig()));
    }

    [Theory]
    [InlineData(EReflectionMode.NORMAL, "reflect")]
    [InlineData(EReflectionMode.ReceiveOnly, "receiveonly")]
    [InlineData(EReflectionMode.SendOnly, "sendonly")]
    public void BridgeConfig_IsWrittenUnderTheLaunchConfigsNames(EReflectionMode reflectionMode, string flag)
    {
        KeepingSettingsFile("bridge.json", path =>
        {
            var model = new ConnectionModel { BridgeName = "Studio B", GroupNames = "public,studio", IPAddressString = "10.0.0.2", Port = 6000, BufferLength = 200, EncryptionKey = "secret", ReflectionMode = reflectionMode };
            var config = new BridgeConfig();
            // The model fills the launch config, then Join is set by hand, so the file should hold
            // a join key and no host key.
            model.CopyTo(config.LaunchConfig);
            config.LaunchConfig.Join = true;

            // Creating the wrapper and disposing it at once must be enough to write bridge.json,
            // which the checks below read back.
            using (new SettingsWrapper(null, config)) { }

            var bridge = JsonNode.Parse(File.ReadAllText(path))!["bridge"]!.AsObject();
            Assert.Equal("Studio B", (string)bridge["id"]!);
            Assert.Equal("10.0.0.2", (string)bridge["address"]!);
            Assert.Equal(6000, (int)bridge["port"]!);
            Assert.Equal(200, (int)bridge["bufferdelay"]!);
            Assert.Equal("secret", (string)bridge["secure"]!);
            Assert.True((bool)bridge["join"]!);
            Assert.False(bridge.ContainsKey("host"));
            Assert.False(bridge.ContainsKey("groupNames"));
            // Where keeps the names in order, so any second reflection flag would make the
            // sequence longer than the single expected flag.
            Assert.Equal(new[] { flag }, new[] { "reflect", "receiveonly", "sendonly" }.Where(bridge.ContainsKey));
            Assert.True((bool)bridge[flag]!);
        });
    }

    [Fact]
    public void BridgeSettings_KeepsModelValuesAndReportsTheirChanges()
    {
        KeepingSettingsFile("service_settings.json", _ =>
        {
            var settings = new BridgeSettings();
            var changes = new List<string>();
            // Records the name of each top-level property the settings object reports as changed.
            settings.PropertyChanged += (_, e) => changes.Add(e.PropertyName!);
            using (new SettingsWrapper(null, settings))
            {
                // Each edit of a nested model property should surface as one change of its owning
                // model, so the two LocalModel edits give two entries.
                settings.HostModel.Port = 6001;
                settings.JoinModel.IPAddressString = "10.0.0.3";
                settings.LocalModel.SendGroupNames = "studio";
                settings.LocalModel.OutputEncoder = EOutputEncoderType.HEVC;
            }
            Assert.Equal(new[] { "HostModel", "JoinModel", "LocalModel", "LocalModel" }, changes);

            // A fresh object loaded through a second wrapper must see the values the first wrapper
            // saved when it was disposed.
            var loaded = new BridgeSettings();
            using (new SettingsWrapper(null, loaded))
            {
                Assert.Equal(6001, loaded.HostModel.Port);
                Assert.Equal("10.0.0.3", loaded.JoinModel.IPAddressString);
                Assert.Equal("studio", loaded.LocalModel.SendGroupNames);
                Assert.Equal(EOutputEncoderType.HEVC, loaded.LocalModel.OutputEncoder);

                changes.Clear();
                // Subscribed after loading, to check that a loaded object still forwards changes
                // of its nested models.
                loaded.PropertyChanged += (_, e) => changes.Add(e.PropertyName!);
                loaded.JoinModel.BufferLength = 100;
                Assert.Equal(new[] { "JoinModel" }, changes);
            }
        });
    }

    [Fact]
    public void SourceSettings_AreWrittenButNeverLoaded()
    {
        KeepingSettingsFile("src_config.json", path =>
        {
            var written = new SourceSettings();
            // Receive should be written to the file under torralix, groups, recv.
            written.TORRALIXRoot.Groups.Receive = "studio";
            using (new SettingsWrapper(null, written)) { }
            Assert.Equal("studio", (string)JsonNode.Parse(File.ReadAllText(path))!["torralix"]!["groups"]!["recv"]!);

            // Loading through a wrapper ignores the file just written, so Receive keeps its
            // default of null.
            var loaded = new SourceSettings();
            using (new SettingsWrapper(null, loaded))
            {
                Assert.Null(loaded.TORRALIXRoot.Groups.Receive);
            }
        });
    }

    [Fact]
    public void LogEntry_SplitsItsEventNameAndParsesTimeSeriesValues()
    {
        // The EventId's Id carries the LogType, and its name carries the facility and event name
        // joined by " : ".
        var measured = new LogEntry("bandwidth value: 12.5", new EventId((int)LogType.TimeSeries, "Bridge : Bandwidth"), LogLevel.Information, null);
        var plain = new LogEntry("bandwidth value: 12.5", new EventId((int)LogType.Default, "Bridge"), LogLevel.Warning, null);

        Assert.Equal(("Bridge", "Bandwidth", 12.5), (measured.Facility, measured.EventName, measured.Value));
        // With the Default type the name is not split and the value text is not parsed, leaving
        // both null.
        Assert.Equal(("Bridge", null, null), (plain.Facility, plain.EventName, plain.Value));
    }
}
