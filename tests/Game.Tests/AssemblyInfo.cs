using Xunit;

// The engine stand-in is static: tests that run frames must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
