using Xunit;

// The app holds process-wide state (settings, Application.Current, MessagingCenter, the database
// path), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
