// The app keeps its state in statics (SessionService, Application.Current): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
