/*
 * Abstracts how event handlers are invoked, for both plain and typed EventArgs handlers.
 */
using System;

namespace SytaLia
{
    public interface IDispatcher
    {
        void DispatchEvent(Object sender, EventHandler handler);

        void DispatchEvent<T>(Object sender, EventHandler<T> handler, T args) where T : EventArgs;
    }
}
