/*
 * Routes the raising of events through an implementation, with or without typed event arguments.
 */
using System;

namespace SytaLia
{
    public interface IDispatcher
    {
        void DispatchEvent(object sender, EventHandler handler);
        void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs;
    }
}
