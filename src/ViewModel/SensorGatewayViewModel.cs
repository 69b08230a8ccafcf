/*
 * Wraps one SensorGateway for editing. The ID, name and Modbus port are string properties kept in
 * sync with the model and validated on every change, while IsSelected is synchronized without
 * validation. HasError ORs the three fields' error states, and both the gateway dialog and
 * PconvViewModel check it before accepting input.
 */
using System.Linq;
using System.Reactive.Linq;
using ConfigEditor.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
	public class SensorGatewayViewModel
	{
		private ReactiveProperty<bool> hasErrors;

		/// <summary>
		/// ゲートウェイデータ
		/// </summary>
		public SensorGateway Model { get; }

		/// <summary>
		/// GW ID
		/// </summary>
		public ReactiveProperty<string> GatewayID { get; private set; }

		/// <summary>
		/// 名前
		/// </summary>
		public ReactiveProperty<string> DisplayName { get; private set; }

		/// <summary>
		/// ポート番号
		/// </summary>
		public ReactiveProperty<string> ModbusPort { get; private set; }

		/// <summary>
		/// 選択フラグ
		/// </summary>
		public ReactiveProperty<bool> IsSelected { get; private set; }

		/// <summary>
		/// エラー検証
		/// </summary>
		public ReactiveProperty<bool> HasError
		{
			get
			{
				// Created lazily on first read and reused afterwards, so every caller observes the
				// same property.
				if (hasErrors == null)
				{
					hasErrors = new[]
					{
						GatewayID.ObserveHasErrors,
						DisplayName.ObserveHasErrors,
						ModbusPort.ObserveHasErrors,
					}.CombineLatest(x => x.Any(y => y))
						.ToReactiveProperty();
				}

				return hasErrors;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="model"></param>
		public SensorGatewayViewModel(SensorGateway model)
		{
			this.Model = model;

			GatewayID = model.ToReactivePropertyAsSynchronized(
					m => m.GatewayID, ignoreValidationErrorValue: true)
				.SetValidateNotifyError(x => Validations.GatewayIDValidation(x));

			DisplayName = model.ToReactivePropertyAsSynchronized(
					m => m.DisplayName, ignoreValidationErrorValue: true)
				.SetValidateNotifyError(x => Validations.StringNotEmptyValidation(x));

			// ignoreValidationErrorValue keeps rejected text out of the model, so uint.Parse runs
			// only on text that passed UIntValidation.
			ModbusPort = model.ToReactivePropertyAsSynchronized(
					m => m.ModbusPort, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
				.SetValidateNotifyError(x => Validations.UIntValidation(x));

			// Not validated and not part of HasError.
			IsSelected = model.ToReactivePropertyAsSynchronized(
				m => m.IsSelected);
		}
	}
}
