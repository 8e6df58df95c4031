/*
 * Memento pattern contracts: a disposable snapshot holding a description and a state, and an
 * originator that creates snapshots and sets its state from one.
 */
using System;

namespace SmartFrame.Basic
{
    public interface IMemento<T> : IDisposable
    {
        string Description { get; set; }
        T State { get; }
    }

    public interface IOriginator<T>
    {
        IMemento<T> SetState(IMemento<T> memento);
        IMemento<T> CreateMemento();
        IMemento<T> CreateMemento(IMemento<T> memento);
    }
}
