/*
 * Main window code that sets the title and hands window events to MainViewModel, closing itself
 * when the view model's CloseTrigger sends true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ConfigEditor.ViewModel;

namespace ConfigEditor.View
{
    /// <summary>
    /// メイン画面。Loaded, Closing and CloseTrigger are wired to MainViewModel here.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = AppConst.DisplayAppName;
        }

        /// <summary>
        /// The cast fails unless DataContext is a MainViewModel, which App sets before Show.
        /// </summary>
        private MainViewModel ViewModel => (MainViewModel)DataContext;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed before LoadedCommand runs, so a close requested during loading reaches
            // the window.
            ViewModel.CloseTrigger.Subscribe(close =>
            {
                if (close) { Close(); }
            });
            ViewModel.LoadedCommand.Execute();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.ClosingCommand.Execute();
        }
    }
}
