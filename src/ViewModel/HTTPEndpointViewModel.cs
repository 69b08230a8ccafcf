/*
 * Wraps one HTTPEndpoint as two-way reactive properties for editing, and each edit writes straight
 * back to the model. Text fields carry validators. Numeric fields are shown as strings and parsed
 * back. HasError combines the validated fields into one flag that callers check before accepting
 * input.
 */
using ConfigEditor.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Linq;
using System.Reactive.Linq;

namespace ConfigEditor.ViewModel
{
    public class HTTPEndpointViewModel
    {
        public HTTPEndpointViewModel(HTTPEndpoint model)
        {
            Model = model;
            // The synchronized property updates both ways, so Model reflects edits immediately
            // rather than on commit.
            Name = model.ToReactivePropertyAsSynchronized(m => m.Name)
                .SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
            // IsForSoracom and IsSelected have no validator and are left out of HasError.
            IsForSoracom = model.ToReactivePropertyAsSynchronized(m => m.IsForSoracom);
            Endpoint = model.ToReactivePropertyAsSynchronized(m => m.Endpoint)
                .SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
            PingHost = model.ToReactivePropertyAsSynchronized(m => m.PingHost)
                .SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
            // QueueSize is converted to a string for display and parsed with uint.Parse on the way
            // back. The final true skips writing back while the validator reports an error, so
            // text such as "abc" leaves the model's last valid value unchanged instead of reaching
            // Parse.
            QueueSize = model.ToReactivePropertyAsSynchronized(m => m.QueueSize, x => x.ToString(), x => uint.Parse(x), ReactivePropertyMode.Default, true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            // Same string round-trip as QueueSize, but float.Parse uses the current culture's
            // number format.
            RequestTimeout = model.ToReactivePropertyAsSynchronized(m => m.RequestTimeout, x => x.ToString(), x => float.Parse(x), ReactivePropertyMode.Default, true)
                .SetValidateNotifyError(x => Validations.FloatValidation(x));
            IsSelected = model.ToReactivePropertyAsSynchronized(m => m.IsSelected);
        }

        public HTTPEndpoint Model { get; }
        public ReactiveProperty<string> Name { get; private set; }

        public ReactiveProperty<bool> IsForSoracom { get; private set; }

        public ReactiveProperty<string> Endpoint { get; private set; }

        public ReactiveProperty<string> PingHost { get; private set; }

        public ReactiveProperty<string> QueueSize { get; private set; }

        public ReactiveProperty<string> RequestTimeout { get; private set; }

        public ReactiveProperty<bool> IsSelected { get; private set; }

        private ReactiveProperty<bool> hasErrors;
        /// <summary>
        /// Built lazily on first access and cached. It is true while any of the five validated
        /// fields has errors, for example when Name is fine but Endpoint is empty.
        /// </summary>
        public ReactiveProperty<bool> HasError =>
            hasErrors ?? (hasErrors = new[]
            {
                    Name.ObserveHasErrors,
                    Endpoint.ObserveHasErrors,
                    PingHost.ObserveHasErrors,
                    QueueSize.ObserveHasErrors,
                    RequestTimeout.ObserveHasErrors
            }.CombineLatest(x => x.Any(y => y))
            .ToReactiveProperty());
    }
}
