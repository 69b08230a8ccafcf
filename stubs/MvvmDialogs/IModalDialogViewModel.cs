// Stand-in for MvvmDialogs' IModalDialogViewModel: a view model whose DialogResult closes its window.
using System.ComponentModel;

namespace MvvmDialogs
{
    public interface IModalDialogViewModel : INotifyPropertyChanged
    {
        bool? DialogResult { get; }
    }
}
