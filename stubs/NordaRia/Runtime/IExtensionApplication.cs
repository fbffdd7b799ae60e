// Stand-in for the CAD host (not rebuilt): the plug-in's entry point the host calls on load and on exit.
namespace NordaRia.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
