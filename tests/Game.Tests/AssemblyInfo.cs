using Xunit;

// The engine stand-in's frame loop and scenes are global: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
