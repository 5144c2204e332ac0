using System.Windows;

namespace SDVController
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
