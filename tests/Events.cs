/*
 * Queues items from event handlers, which may run on other threads, in a blocking collection. A
 * test can then wait for the next item, or gather every item that arrives within a pause.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Tests
{
    // Collects what event handlers report, so that a test can wait for it.
    public class Events<T>
    {
        readonly BlockingCollection<T> items = new BlockingCollection<T>();

        public void Add(T item) => items.Add(item);

        public T Next(int seconds = 5)
        {
            Assert.True(items.TryTake(out var item, TimeSpan.FromSeconds(seconds)), $"no {typeof(T).Name} arrived");
            return item;
        }

        public List<T> Drain(int milliseconds = 300)
        {
            // The pause lets late handlers report first. The loop then takes what is there without
            // waiting.
            Thread.Sleep(milliseconds);
            var list = new List<T>();
            while (items.TryTake(out var item)) list.Add(item);
            return list;
        }
    }
}
