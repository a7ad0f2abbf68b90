using Xunit;

// The tests start servers on loopback ports and share static test hosts: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
