using Xunit;

// Scenes share the engine's static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
