using Xunit;

// Mono's WCF reads its configuration section unsafely when several threads start hosts and
// clients at once, and some services listen on their fixed ports: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
