/*
 * The platform stand-in keeps its items in one in-memory store per process, so the tests of this
 * assembly run one at a time.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
