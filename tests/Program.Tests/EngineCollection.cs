using Xunit;

namespace Program.Tests
{
    // Tests that change the engine stand-in's static state (Application paths, SelvoroManager.instance) run here, one at a time.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public sealed class EngineCollection { }
}
