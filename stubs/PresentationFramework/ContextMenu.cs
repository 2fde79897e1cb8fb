// Stand-in for WPF's PresentationFramework, which Mono does not have, so that the tests can load
// the configuration tool's WPF-free logic (the source-file tree's Node holds a ContextMenu). It is
// copied beside the tests only and holds just that type; PublicKey.snk is WPF's public key, which
// every assembly that references WPF carries, so the tool's reference resolves to this assembly.
namespace System.Windows.Controls
{
    public class ContextMenu
    {
    }
}
