using Xunit;

// The WinForms controls under test share one X display; the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
