// The engine stand-in keeps one world (scene, time, objects): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
