// The start: runs the backend stand-in on loopback, loads the launch scene, then runs the commands read
// from standard input, one a line, each echoed before it runs, until the input ends or the game quits.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Environment.SetEnvironmentVariable("STUB_WEB_BASE", BackendStub.Start());
        GameScenes.Register();
        Engine.LoadScene(0);
        var driver = new HostDriver();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            var output = driver.Execute(line);
            if (output != null) Console.WriteLine(output);
        }
        BackendStub.Stop();
    }
}
