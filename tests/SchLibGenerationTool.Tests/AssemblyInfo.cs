using Xunit;

// The host globals, the clipboard and WinForms are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
