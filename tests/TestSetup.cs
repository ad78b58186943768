using Xunit;

// WinForms under Mono keeps one UI thread state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
