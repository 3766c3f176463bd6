// Stand-in for the TORRALIX Discovery Server, which can't be had here: it says it runs, and runs until stopped.
Console.WriteLine("TORRALIX Discovery Server running.");
Thread.Sleep(Timeout.Infinite);
