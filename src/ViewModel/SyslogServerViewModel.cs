/*
 * Wraps a SyslogServer model for editing. It keeps host and port in two-way sync with the model
 * and exposes one HasError flag for the two validated fields.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ConfigEditor.Model;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
    public class SyslogServerViewModel
    {
        public SyslogServer Model { get; }
        public ReactiveProperty<string> Host { get; private set; }
        public ReactiveProperty<string> Port { get; private set; }
        public ReactiveProperty<bool> IsSelected { get; private set; }

        private ReactiveProperty<bool> hasErrors;
        /// <summary>
        /// Built on first read and then cached; it is true while Host or Port has a validation
        /// error.
        /// </summary>
        public ReactiveProperty<bool> HasError => hasErrors ??
            (hasErrors = new[]
            {
                    Host.ObserveHasErrors,
                    Port.ObserveHasErrors,
            }.CombineLatest(x => x.Any(y => y)).ToReactiveProperty());

        public SyslogServerViewModel(SyslogServer model)
        {
            this.Model = model;
            Host = model.ToReactivePropertyAsSynchronized(m => m.Host).SetValidateNotifyError(x => Validations.IPAddrValidation(x));
            // Because the port is parsed as a ushort, the model can only hold 0 to 65535. Text
            // that fails UShortValidation is not written back.
            Port = model.ToReactivePropertyAsSynchronized(m => m.Port, x => x.ToString(), x => ushort.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UShortValidation(x));
            IsSelected = model.ToReactivePropertyAsSynchronized(m => m.IsSelected);
        }
    }
}
