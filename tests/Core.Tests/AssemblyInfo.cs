using Xunit;

// ServiceTool.ServiceProvider, TranslationContext and the console are process-wide, so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
