// Stand-in for SRDebugger (namespaces SRDebugger, SRDebugger.Services): no debug overlay is drawn; Init
// registers the stand-in's services and creates the debug service.
using SRDebugger.Services;
using SRF.Service;

namespace SRDebugger
{
    public static class SRDebug
    {
        public static IDebugService Instance { get; private set; }
        public static bool IsInitialized => Instance != null;

        public static void Init()
        {
            if (Instance != null) return;
            SRServiceManager.RegisterAssembly<IDebugService>();
            Instance = SRServiceManager.GetService<IDebugService>();
        }
    }
}

namespace SRDebugger.Services
{
    public interface IDebugService { }
    public interface IConsoleService { }

    sealed class DebugService : IDebugService { }
    sealed class ConsoleService : IConsoleService { }
}
