// Stand-in for the outside Fluent ribbon library, written from the project's callers
// (002_FantasticModeler's XAML and code): the main window's root element.
using System.Windows;

namespace Fluent
{
    public class MetroWindow : Window
    {
    }
}
