/*
 * Wraps a Sensor model for editing. Each field is a ReactiveProperty kept in two-way sync with the
 * model, numbers are edited as text, and each editable value except the two flags has a validator.
 * HasError folds the error states of those validated fields into one flag. The disconnect
 * threshold's validation reads IsUsedIndividual, so that flag is built before the threshold and
 * each of its changes re-runs the threshold's check.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ConfigEditor.Model;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
    public class SensorViewModel
    {
        public Sensor Model { get; }
        public ReactiveProperty<string> SensorID { get; private set; }
        public ReactiveProperty<string> DisplayName { get; private set; }
        public ReactiveProperty<string> AccThreshold { get; private set; }
        public ReactiveProperty<string> IlluminanceThresholdFirst { get; private set; }
        public ReactiveProperty<string> IlluminanceThresholdSecond { get; private set; }
        public ReactiveProperty<string> IlluminanceThresholdThird { get; private set; }
        public ReactiveProperty<bool> IsUsedIndividual { get; private set; }
        public ReactiveProperty<string> DisconnectThreshold { get; private set; }
        public ReactiveProperty<string> ModbusPort { get; private set; }
        public ReactiveProperty<bool> IsSelected { get; private set; }

        private ReactiveProperty<bool> hasErrors;
        /// <summary>
        /// Combines the latest error state of the eight validated fields and is true when any of
        /// them is in error; IsUsedIndividual and IsSelected have no validator and are left out.
        /// Because of the ??, the combined property is built on the first read and reused
        /// afterwards. It must not be read before the constructor has assigned these fields.
        /// </summary>
        public ReactiveProperty<bool> HasError => hasErrors ??
            (hasErrors = new[]
            {
                    SensorID.ObserveHasErrors,
                    DisplayName.ObserveHasErrors,
                    AccThreshold.ObserveHasErrors,
                    IlluminanceThresholdFirst.ObserveHasErrors,
                    IlluminanceThresholdSecond.ObserveHasErrors,
                    IlluminanceThresholdThird.ObserveHasErrors,
                    DisconnectThreshold.ObserveHasErrors,
                    ModbusPort.ObserveHasErrors
            }.CombineLatest(x => x.Any(y => y)).ToReactiveProperty());

        public SensorViewModel(Sensor model)
        {
            this.Model = model;
            // Each property is two-way synced with the model and its validator flags text for the
            // view.
            SensorID = model.ToReactivePropertyAsSynchronized(m => m.SensorID).SetValidateNotifyError(x => Validations.SensorIDValidation(x));
            // The name is kept as plain text with no parser, so what passes validation reaches the
            // model as typed.
            DisplayName = model.ToReactivePropertyAsSynchronized(m => m.DisplayName).SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));
            // Numeric fields are edited as text and parsed back on write, for example "12.5"
            // becomes 12.5f; text that fails validation is not parsed and the model keeps its value.
            AccThreshold = model.ToReactivePropertyAsSynchronized(m => m.AccThreshold, x => x.ToString(), x => float.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.FloatValidation(x));
            // The three illuminance thresholds are each validated and parsed on their own; nothing
            // here checks their order against one another.
            IlluminanceThresholdFirst = model.ToReactivePropertyAsSynchronized(m => m.IlluminanceThresholdFirst, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            IlluminanceThresholdSecond = model.ToReactivePropertyAsSynchronized(m => m.IlluminanceThresholdSecond, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            IlluminanceThresholdThird = model.ToReactivePropertyAsSynchronized(m => m.IlluminanceThresholdThird, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            IsUsedIndividual = model.ToReactivePropertyAsSynchronized(m => m.IsUsedIndividual);
            // The threshold is only checked while IsUsedIndividual is true; otherwise any text
            // passes, and text that is no number leaves the model's value as it is.
            DisconnectThreshold = model.ToReactivePropertyAsSynchronized(m => m.DisconnectThreshold, x => x.ToString(), x => uint.TryParse(x, out var threshold) ? threshold : model.DisconnectThreshold, ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => !IsUsedIndividual.Value ? null : Validations.UIntValidation(x));
            // ReactiveProperty raises its current value on subscribe, so this runs once during
            // construction and again each time the flag changes. The threshold's error then
            // appears or clears at once. The subscription must come after DisconnectThreshold is
            // assigned.
            IsUsedIndividual.AsObservable().Subscribe(_ => DisconnectThreshold.ForceValidate());
            // The port is only checked as an unsigned integer here; this view model applies no
            // narrower range.
            ModbusPort = model.ToReactivePropertyAsSynchronized(m => m.ModbusPort, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
                .SetValidateNotifyError(x => Validations.UIntValidation(x));
            IsSelected = model.ToReactivePropertyAsSynchronized(m => m.IsSelected);
        }
    }
}
