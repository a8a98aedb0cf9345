using System.Windows;

namespace FantasticModeler
{
    public partial class App : Application
    {
    }
}
