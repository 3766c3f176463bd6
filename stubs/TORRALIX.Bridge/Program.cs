// Stand-in for the TORRALIX Bridge program, which can't be had here. It reads the config files it is given
// (bridge.json, dest_config.json and, for a local bridge, src_config.json), prints a status line naming its mode and
// the settings it read, a GPU-limit line where an HX codec is asked for and the machine has no GPU, then a bandwidth
// line every two seconds from those settings, until it is stopped.
using System.Text.Json.Nodes;

var configs = args.Select(x => JsonNode.Parse(File.ReadAllText(x))!).ToList();
JsonNode? Find(string key) => configs.Select(x => x[key]).FirstOrDefault(x => x is not null);

var bridge = Find("bridge");
var groups = Find("torralix")?["groups"];
var proxyHX = Find("proxyhx");
var mode = bridge?["host"] is not null ? "host" : bridge?["join"] is not null ? "join" : "local";
var codec = (string?)proxyHX?["codec"] ?? "none";
var bitrate = (double?)proxyHX?["bitrate"] ?? 0;
var connection = mode switch
{
    "host" => $"port {bridge?["port"]}",
    "join" => $"{bridge?["address"]}:{bridge?["port"]}",
    _ => "this network"
};

Console.WriteLine($"status: {mode} \"{bridge?["id"]}\" on {connection}, groups {groups?["recv"]} -> {groups?["send"]}, codec {codec}");
if (codec is not ("none" or "torralix") && !Gpus.Find().Any())
{
    Console.Error.WriteLine($"gpu_limit: no GPU found to encode {codec}");
}

while (true)
{
    Console.WriteLine($"bandwidth: {bitrate:0.00} Mbps ({codec})");
    Thread.Sleep(2000);
}
