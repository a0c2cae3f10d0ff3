using Xunit;

// The store stand-in and the library's pool, cache and event registrations are process-wide, so
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
