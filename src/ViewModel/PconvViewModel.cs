/*
 * Binds the Pconv settings: two numeric text fields synchronized with PconvModel, plus live
 * view-model collections mirroring the model's sensors and sensor gateways. Per-item HasError
 * streams are folded into one flag per collection, and those two flags plus the two fields' own
 * validation feed the combined HasError. Add, edit and delete commands forward to the model and
 * route any exception to the shared error handler. The constructor also hands the model delegates
 * that open the sensor and gateway edit dialogs and a confirmation box, so the model can ask the
 * user without knowing the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ConfigEditor.Model;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
	/// <summary>
	/// Pconv データバインディングクラス
	/// </summary>
	public class PconvViewModel : ObservableObject
	{
		private PconvModel _model;
		private ReactiveProperty<bool> _hasError;

		/// <summary>
		/// Pconv ModbusTCP ポート番号
		/// </summary>
		public ReactiveProperty<string> PconvModbusPort { get; private set; }

		/// <summary>
		/// 規定の切断判定時間
		/// </summary>
		public ReactiveProperty<string> DefaultDisconnectThreshold { get; private set; }

		/// <summary>
		/// センサ
		/// </summary>
		public ReadOnlyReactiveCollection<SensorViewModel> Sensors { get; private set; }

		/// <summary>
		/// センサのエラー検証
		/// </summary>
		public ReactiveProperty<bool> HasErrorSensors { get; private set; }

		/// <summary>
		/// センサーゲートウェイ
		/// </summary>
		public ReadOnlyReactiveCollection<SensorGatewayViewModel> SensorGateways { get; private set; }

		/// <summary>
		/// センサーゲートウェイのエラー検証
		/// </summary>
		public ReactiveProperty<bool> HasErrorSensorGateways { get; private set; }

		/// <summary>
		/// エラー検証
		/// </summary>
		public ReactiveProperty<bool> HasError
		{
			get
			{
				if (_hasError == null)
				{
					// Built on first access and cached. CombineLatest emits the OR of the latest
					// values from all four sources, so port valid, threshold valid, sensors false
					// and gateways true gives true.
					_hasError = new IObservable<bool>[]
					{
						// 入力値はエラー検証を行わずに作成されるため HasError を確認してエラーチェックする
						PconvModbusPort.ObserveHasErrors,
						DefaultDisconnectThreshold.ObserveHasErrors,
						HasErrorSensors,
						HasErrorSensorGateways,
					}.CombineLatest(x => x.Any(y => y))
						.ToReactiveProperty();
				}

				return _hasError;
			}
		}

		/// <summary>
		/// Sensor 追加コマンド
		/// </summary>
		public ReactiveCommand AddSensorCommand { get; private set; }

		/// <summary>
		/// Sensor 編集コマンド
		/// </summary>
		public ReactiveCommand EditSensorCommand { get; private set; }

		/// <summary>
		/// Sensor 削除コマンド
		/// </summary>
		public ReactiveCommand DeleteSensorCommand { get; private set; }

		/// <summary>
		/// SensorGateway 追加コマンド
		/// </summary>
		public ReactiveCommand AddSensorGatewayCommand { get; private set; }

		/// <summary>
		/// SensorGateway 編集コマンド
		/// </summary>
		public ReactiveCommand EditSensorGatewayCommand { get; private set; }

		/// <summary>
		/// SensorGateway 削除コマンド
		/// </summary>
		public ReactiveCommand DeleteSensorGatewayCommand { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="model"></param>
		public PconvViewModel(PconvModel model)
		{
			_model = model;

			// Converts the uint model value to text for display and parses it back with
			// uint.Parse. With ignoreValidationErrorValue, text that UIntValidation rejects stays
			// in the property with an error and is not written to the model.
			PconvModbusPort = model.ToReactivePropertyAsSynchronized(
					m => m.PconvModbusPort, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
				.SetValidateNotifyError(x => Validations.UIntValidation(x));

			DefaultDisconnectThreshold = model.ToReactivePropertyAsSynchronized(
					m => m.DefaultDisconnectThreshold, x => x.ToString(), x => uint.Parse(x), ignoreValidationErrorValue: true)
				.SetValidateNotifyError(x => Validations.UIntValidation(x));

			// Each item in model.Sensors gets its own SensorViewModel, and the collection follows
			// later changes to model.Sensors.
			Sensors = model.Sensors.ToReadOnlyReactiveCollection(x => new SensorViewModel(x));
			HasErrorSensors = new ReactiveProperty<bool>();

			// Recomputes over all sensors instead of taking the emitted value. With sensors A and
			// B both in error, fixing B still leaves the flag true because A still fails.
			Sensors.ObserveElementObservableProperty(x => x.HasError)
				.Subscribe(x => HasErrorSensors.Value = Sensors.Any(y => y.HasError.Value));
			// Removing an item emits no HasError change, so without this the flag would stay true
			// after the only invalid sensor is deleted.
			Sensors.ObserveRemoveChangedItems()
				.Subscribe(x => HasErrorSensors.Value = Sensors.Any(y => y.HasError.Value));

			SensorGateways = model.SensorGateways.ToReadOnlyReactiveCollection(x => new SensorGatewayViewModel(x));
			HasErrorSensorGateways = new ReactiveProperty<bool>();

			// Same recomputation for gateways: any element's HasError change or any removal resets
			// the flag to whether some gateway still has an error.
			SensorGateways.ObserveElementObservableProperty(x => x.HasError)
				.Subscribe(x => HasErrorSensorGateways.Value = SensorGateways.Any(y => y.HasError.Value));
			SensorGateways.ObserveRemoveChangedItems()
				.Subscribe(x => HasErrorSensorGateways.Value = SensorGateways.Any(y => y.HasError.Value));

			// Each command only calls the model. The catch keeps an exception from escaping the
			// command and shows it through DialogHelper instead.
			AddSensorCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						_model.AddSensor();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});

			EditSensorCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						_model.EditSensor();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});

			DeleteSensorCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						_model.DeleteSensor();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});

			AddSensorGatewayCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						_model.AddSensorGateway();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});

			EditSensorGatewayCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						_model.EditSensorGateway();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});

			DeleteSensorGatewayCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						_model.DeleteSensorGateway();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});

			// The model passes a sensor and the sensor list. The dialog is owned by this view
			// model, and the delegate returns true only if the dialog's result was true.
			_model.ShowSensorDialog = (sensor, sensors) => ShowSensorDialog(
				sensor, sensors,
				vm => DialogHelper.Instance.DialogService.ShowDialog<View.SensorDialog>(this, vm));

			_model.ShowSensorGatewayDialog = (sensorGW, sensorGWs) => ShowSensorGatewayDialog(
				sensorGW, sensorGWs,
				vm => DialogHelper.Instance.DialogService.ShowDialog<View.SensorGatewayDialog>(this, vm));

			// Any result other than OK counts as not confirmed.
			_model.ShowConfirmMessageBox = message => DialogHelper.Instance.ShowConfirmMessageBox(this, message)
				== System.Windows.MessageBoxResult.OK;
		}

		/// <summary>
		/// センサーダイアログ
		/// </summary>
		/// <param name="sensor"></param>
		/// <param name="sensors"></param>
		/// <param name="showDialog"></param>
		/// <returns></returns>
		static bool ShowSensorDialog(Sensor sensor, IEnumerable<Sensor> sensors, Func<EditSensorViewModel, bool?> showDialog)
		{
			var dialogVM = new EditSensorViewModel(sensor, sensors);
			// Compares with true so that both false and null become false.
			return showDialog(dialogVM) == true;
		}

		/// <summary>
		/// センサーゲートウェイダイアログ
		/// </summary>
		/// <param name="sensorGateway"></param>
		/// <param name="sensorGateways"></param>
		/// <param name="showDialog"></param>
		/// <returns></returns>
		static bool ShowSensorGatewayDialog(SensorGateway sensorGateway, IEnumerable<SensorGateway> sensorGateways, Func<EditSensorGatewayViewModel, bool?> showDialog)
		{
			var dialogVM = new EditSensorGatewayViewModel(sensorGateway, sensorGateways);
			return showDialog(dialogVM) == true;
		}
	}
}
