using Xunit;

// The engine, its log and the contexts' reference count are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
