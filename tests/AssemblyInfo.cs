using Xunit;

// The stand-in engine is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
