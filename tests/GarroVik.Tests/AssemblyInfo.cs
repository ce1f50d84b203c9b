using Xunit;

// The tests share the program's singletons (AirConfig, AirSocket, the main-thread queue): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
