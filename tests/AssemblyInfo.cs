// Several jobs keep their state in the working folder or in static settings, so the tests run
// one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
