/*
 * Wraps an MQTT broker model in reactive properties that stay in two-way sync with it for editing,
 * turning numeric fields into text and back and adding validation to most fields. The constructor
 * binds each property to its model member. Because ignoreValidationErrorValue is set, a value that
 * fails its validator stays in the view property and is not written to the model. HasError later
 * merges the error streams of the validated properties into one flag.
 */
using ConfigEditor.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Linq;
using System.Reactive.Linq;

namespace ConfigEditor.ViewModel
{
	public class MQTTBrokerViewModel
	{
		public MQTTBroker Model { get; }
		public ReactiveProperty<string> Name { get; private set; }
		public ReactiveProperty<string> Endpoint { get; private set; }
		public ReactiveProperty<string> Port { get; private set; }
		public ReactiveProperty<string> Topic { get; private set; }
		public ReactiveProperty<string> QueueSize { get; private set; }
		public ReactiveProperty<string> Certificate { get; private set; }
		public ReactiveProperty<string> PrivateKey { get; private set; }
		public ReactiveProperty<string> RootCA { get; private set; }
		public ReactiveProperty<string> ClientID { get; private set; }
		public ReactiveProperty<string> User { get; private set; }
		public ReactiveProperty<string> Password { get; private set; }
		public ReactiveProperty<string> ReportInterval { get; private set; }
		public ReactiveProperty<string> ReportTopic { get; private set; }
		public ReactiveProperty<bool> IsSelected { get; private set; }
		/// <summary>
		/// Cached the first time HasError is read, so every later binding shares one combined
		/// subscription.
		/// </summary>
		private ReactiveProperty<bool> _hasErrors;
		public ReactiveProperty<bool> HasError
		{
			get
			{
				// Built lazily, so it must be read only after the constructor has assigned the
				// nine properties. CombineLatest gives true while any of them reports errors.
				// ClientID, User, Password, ReportTopic and IsSelected have no validator and are
				// left out.
				return _hasErrors ?? (_hasErrors = new[] {
						Name.ObserveHasErrors,
						Endpoint.ObserveHasErrors,
						Port.ObserveHasErrors,
						Topic.ObserveHasErrors,
						QueueSize.ObserveHasErrors,
						Certificate.ObserveHasErrors,
						PrivateKey.ObserveHasErrors,
						RootCA.ObserveHasErrors,
						ReportInterval.ObserveHasErrors
					}.CombineLatest(x => x.Any(y => y))
						.ToReactiveProperty());
			}
		}
		public MQTTBrokerViewModel(MQTTBroker model)
		{
			Model = model;
			Name = model
					.ToReactivePropertyAsSynchronized(m => m.Name, ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
			Endpoint = model
					.ToReactivePropertyAsSynchronized(m => m.Endpoint, ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
			// Port text round-trips through ushort. ushort.Parse runs only on text that passed
			// UShortValidation, so "70000" stays on screen with an error while the model keeps its
			// last valid port.
			Port = model
					.ToReactivePropertyAsSynchronized(m => m.Port, x => x.ToString(), x => ushort.Parse(x), ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.UShortValidation(x));
			Topic = model
					.ToReactivePropertyAsSynchronized(m => m.Topic, ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
			QueueSize = model
					.ToReactivePropertyAsSynchronized(m => m.QueueSize, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.UIntValidation(x));
			// The file check with extension "crt" runs only when StringEmptyValidation returns a
			// non-null result, and otherwise the field reports no error. PrivateKey and RootCA
			// follow the same pattern with "key" and "pem".
			Certificate = model
					.ToReactivePropertyAsSynchronized(m => m.Certificate, ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.StringEmptyValidation(x) != null ? Validations.ExistFileValidation(x, "crt") : null);
			PrivateKey = model
					.ToReactivePropertyAsSynchronized(m => m.PrivateKey, ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.StringEmptyValidation(x) != null ? Validations.ExistFileValidation(x, "key") : null);
			RootCA = model
					.ToReactivePropertyAsSynchronized(m => m.RootCA, ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.StringEmptyValidation(x) != null ? Validations.ExistFileValidation(x, "pem") : null);
			// Unvalidated bindings, so each edit is written straight to the model.
			ClientID = model
					.ToReactivePropertyAsSynchronized(m => m.ClientID);
			User = model
					.ToReactivePropertyAsSynchronized(m => m.User);
			Password = model
					.ToReactivePropertyAsSynchronized(m => m.Password);
			ReportInterval = model
					.ToReactivePropertyAsSynchronized(m => m.ReportInterval, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
					.SetValidateNotifyError(x => Validations.UIntValidation(x));
			ReportTopic = model
					.ToReactivePropertyAsSynchronized(m => m.ReportTopic);
			IsSelected = model
					.ToReactivePropertyAsSynchronized(m => m.IsSelected);
		}
	}
}
