// Stand-in for Loom, the main-thread dispatcher: queued actions run on the main thread in the next
// frame (from Frame.EarlyUpdate); RunAsync runs its action on a worker thread.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class Loom
{
    static readonly object gate = new object();
    static List<Action> queued = new List<Action>();
    static int workers;
    // A RunAsync has started and nothing has been queued back since.
    static bool awaitingResult;

    static Loom()
    {
        Frame.EarlyUpdate += RunQueued;
        Frame.PendingSources.Add(() => { lock (gate) return workers > 0 || awaitingResult || queued.Count > 0; });
    }

    public static void QueueOnMainThread(Action<object> action, object state)
    {
        lock (gate)
        {
            queued.Add(() => action(state));
            awaitingResult = false;
            Monitor.PulseAll(gate);
        }
    }

    public static Thread RunAsync(Action action)
    {
        lock (gate)
        {
            workers++;
            awaitingResult = true;
        }
        Thread thread = new Thread(() =>
        {
            try { action(); }
            finally { lock (gate) { workers--; } }
        });
        thread.IsBackground = true;
        thread.Start();
        return thread;
    }

    static void RunQueued()
    {
        List<Action> run;
        lock (gate)
        {
            // Simulated frames outrun real time, so a frame waits (at most 5 s) for work handed to
            // RunAsync to queue its result back.
            long end = Environment.TickCount64 + 5000;
            while (awaitingResult && queued.Count == 0 && Environment.TickCount64 < end)
            {
                Monitor.Wait(gate, (int)Math.Max(1, end - Environment.TickCount64));
            }
            awaitingResult = false;
            run = queued;
            queued = new List<Action>();
        }
        foreach (Action action in run)
        {
            action();
        }
    }
}
