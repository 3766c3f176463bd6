/*
 * Unit checks of the shared Application.TORRALIX.Common helpers: the key-value store with typed
 * subscriptions, the value converters, the enum string attribute, the suffix-trimming extension
 * and the data-collection flag file.
 */
using Application.TORRALIX.Common;
using Application.TORRALIX.Common.Converters;
using Application.TORRALIX.Common.ValueConverters;

namespace TORRALIX.Bridge.Service.Tests;

public class CommonTests
{
    private enum Fruit
    {
        /// <summary>
        /// Apple carries the attribute and Pear does not; the test reads both, plus a value outside
        /// the enum.
        /// </summary>
        [String("Red apple")] Apple,
        Pear,
    }

    [Fact]
    public void KeyValueService_HandsSetValuesToSubscribersAndChecksTypes()
    {
        var service = new KeyValueService();
        var seen = new List<int>();
        using var subscription = service.Subscribe<int>("port", seen.Add);

        service.SetValue("port", 5990);
        service.SetValue("port", 5991);

        Assert.Equal(new[] { 5990, 5991 }, seen);
        Assert.True(service.TryGetValue<int>("port", out var port));
        Assert.Equal(5991, port);
        // A value stored as int is not handed out as string, because the requested type must
        // match.
        Assert.False(service.TryGetValue<string>("port", out _));
    }

    [Fact]
    public void ValueConverters_ConvertOrFallBack()
    {
        Assert.Equal(true, new ResultToBooleanConverter().Convert("x"));
        Assert.Equal(false, new ResultToBooleanConverter().Convert(null!));
        Assert.Equal(42u, new StringToUintValueConverter().Convert("42"));
        // Strings that do not parse, such as a negative number for an unsigned result or letters
        // for a float, become zero instead of throwing.
        Assert.Equal(0u, new StringToUintValueConverter().Convert("-1"));
        Assert.Equal(1.5f, new StringToFloatValueConverter().Convert("1.5"));
        Assert.Equal(0.0f, new StringToFloatValueConverter().Convert("abc"));
    }

    [Fact]
    public void StringAttribute_GetValue_ReadsTheMembersAttribute()
    {
        Assert.Equal("Red apple", StringAttribute.GetValue<StringAttribute>(Fruit.Apple));
        // A defined member without the attribute gives an empty string, while a value outside the
        // enum gives null.
        Assert.Equal(string.Empty, StringAttribute.GetValue<StringAttribute>(Fruit.Pear));
        Assert.Null(StringAttribute.GetValue<StringAttribute>((Fruit)7));
    }

    [Fact]
    public void TrimEnd_RemovesOnlyAMatchingSuffix()
    {
        Assert.Equal("bridge", "bridge.json".TrimEnd(".json"));
        Assert.Equal("bridge.json", "bridge.json".TrimEnd(".xml"));
        // The default comparison is case-sensitive, so .JSON does not match.
        Assert.Equal("bridge.json", "bridge.json".TrimEnd(".JSON"));
        Assert.Equal("bridge", "bridge.json".TrimEnd(".JSON", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void IsDataCollectionFlagTrue_FollowsTheFlagFile()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TORRALIX");
        var file = Path.Combine(folder, "torralix-data-settings.v1.json");
        // Any flag file already there is saved and put back in finally, since the folder is shared
        // by the whole machine.
        var existing = File.Exists(file) ? File.ReadAllText(file) : null;
        // The folder is created first so File.Delete does not throw on a missing directory. A
        // missing file alone is not an error for File.Delete.
        Directory.CreateDirectory(folder);
        try
        {
            File.Delete(file);
            Assert.False(TORRALIXCommonUtils.IsDataCollectionFlagTrue());

            File.WriteAllText(file, "{\"collect_data\": true}");
            Assert.True(TORRALIXCommonUtils.IsDataCollectionFlagTrue());

            File.WriteAllText(file, "{\"collect_data\": false}");
            Assert.False(TORRALIXCommonUtils.IsDataCollectionFlagTrue());
        }
        finally
        {
            if (existing is null)
                File.Delete(file);
            else
                File.WriteAllText(file, existing);
        }
    }
}
