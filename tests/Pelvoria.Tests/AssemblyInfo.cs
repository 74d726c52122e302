// The tests share one database and one site: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
