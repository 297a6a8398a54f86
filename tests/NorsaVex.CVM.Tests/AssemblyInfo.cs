using Xunit;

// The tests host WCF services and TCP servers on fixed localhost ports: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
