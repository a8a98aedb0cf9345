// Stand-in for the outside Xceed AvalonDock library, written from the project's callers
// (002_FantasticModeler's XAML and code): the docking host, which shows its LayoutRoot.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : ContentControl
    {
    }
}
