using Xunit;

// Calculations keeps its parsed input in static fields, as the host calls it one job at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]
