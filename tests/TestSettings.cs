using Xunit;

// The framework and the resolvers keep static caches that are not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
