using Xunit;

// The program keeps its state in statics and one SQLite file, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
