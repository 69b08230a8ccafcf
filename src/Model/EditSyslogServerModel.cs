/*
 * Empty observable class; MainModel only creates and keeps one instance.
 */
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using System.Windows;

namespace ConfigEditor.Model
{
    public class EditSyslogServerModel : ObservableObject
    {
    }
}
