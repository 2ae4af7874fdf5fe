using Xunit;

// The tests share one registry store, one device stand-in and one display: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
