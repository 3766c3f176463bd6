// Stand-in for the ProxyHX GPU test program, which can't be had here: prints "Auto" and then each GPU it finds on
// this machine, one a line, as the service's ProxyHXTestService reads them.
Console.WriteLine("Auto");
foreach (var gpu in Gpus.Find())
{
    Console.WriteLine(gpu);
}
