using System.Windows;
using ConfigEditor.View;
using ConfigEditor.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using MvvmDialogs;

namespace ConfigEditor
{
    public partial class App : Application
    {
        /// <summary>
        /// Registers the dialog service that MainViewModel asks Ioc for, then shows the main window.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Ioc.Default.ConfigureServices(
                new ServiceCollection()
                    .AddSingleton<IDialogService, DialogService>()
                    .BuildServiceProvider());
            new MainWindow { DataContext = new MainViewModel() }.Show();
        }
    }
}
