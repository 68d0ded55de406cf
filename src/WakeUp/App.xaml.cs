using System.Windows;

namespace WakeUp
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application

    {
    }
}
