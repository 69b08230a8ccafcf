/*
 * Exposes a host name from HostNameModel as a two-way synchronized reactive property validated by
 * HostNameValidation. HasError reports whether that value currently fails validation.
 */
using ConfigEditor.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Linq;
using System.Reactive.Linq;

namespace ConfigEditor.ViewModel
{
    public class HostNameViewModel
    {
        private HostNameModel _model;

        public HostNameViewModel(HostNameModel model)
        {
            _model = model;
            HostName = model.ToReactivePropertyAsSynchronized(m => m.HostName)
                .SetValidateNotifyError(x => Validations.HostNameValidation(x));
        }
        public ReactiveProperty<string> HostName { get; private set; }

        private ReactiveProperty<bool> _hasError;
        /// <summary>
        /// Built lazily and cached. With a single source, it simply follows HostName's error state.
        /// </summary>
        public ReactiveProperty<bool> HasError =>
            _hasError ?? (_hasError = new[]
            {
                    HostName.ObserveHasErrors,
            }.CombineLatest(x => x.Any(y => y))
            .ToReactiveProperty());
    }
}
