// Part of the stand-ins for the ProxyHX GPU test program and the TORRALIX Bridge: the GPUs of this machine that the
// NVIDIA driver reports (none where it is not loaded).
static class Gpus
{
    public static IEnumerable<string> Find()
    {
        const string driverFolder = "/proc/driver/nvidia/gpus";
        if (!Directory.Exists(driverFolder))
        {
            return [];
        }

        return Directory.GetDirectories(driverFolder)
            .SelectMany(x => File.ReadLines(Path.Combine(x, "information")))
            .Where(x => x.StartsWith("Model:"))
            .Select(x => x["Model:".Length..].Trim());
    }
}
