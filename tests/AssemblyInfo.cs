// The engine stand-in is static (one player loop, one set of scenes), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
