using Xunit;

// The engine stand-in, the profile service and the settings are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
