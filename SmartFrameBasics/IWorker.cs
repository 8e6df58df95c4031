/*
 * A contract for a startable, cancellable job that exposes busy and cancelled flags.
 */
using System;

namespace SmartFrame.Basic
{
    public interface IWorker
    {
        Boolean IsBusy { get; }
        Boolean IsCancelled { get; }
        Boolean Start();
        Boolean Cancel();
    }
}
