using Xunit;

// The tests share one registry and the SettingProvider singleton, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
