// The engine stand-in is static, like the engine: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
