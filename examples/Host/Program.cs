/*
 * Uses real-time frames when --realtime is given or standard input is not redirected, then
 * registers the scenes, starts Menu and reads commands from standard input.
 */
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        EngineLoop.RealTime = Array.IndexOf(args, "--realtime") >= 0 || !Console.IsInputRedirected;
        Host.RegisterScenes();
        Host.Start();
        Host.Run(Console.In);
    }
}
