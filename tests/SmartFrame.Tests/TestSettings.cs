using Xunit;

// The program's managers are singletons and Mono's runtime is not at ease with many test threads at once:
// the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
