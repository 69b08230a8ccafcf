/*
 * Drives the modal dialog for editing a single sensor. The passed sensor is wrapped in a
 * SensorViewModel that is synchronized with it, and the sensor list is exposed for binding. OK
 * succeeds only when the wrapper reports no validation errors, and then DialogResult becomes true.
 * Otherwise an ApplicationException is raised and caught, the shared error handler shows it, and
 * DialogResult stays false.
 */
using System;
using System.Collections.Generic;
using ConfigEditor.Model;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
	class EditSensorViewModel : ObservableObject, IModalDialogViewModel
	{
		EditSensorModel _model = new EditSensorModel();
		bool? _dialogResult = false;

		/// <summary>
		/// 入力データ
		/// </summary>
		public SensorViewModel Sensor { get; private set; }

		/// <summary>
		/// センサー
		/// </summary>
		public IEnumerable<Sensor> Sensors { get; private set; }

		/// <summary>
		/// OK ボタンコマンド
		/// </summary>
		public ReactiveCommand OKCommand { get; private set; }

		/// <summary>
		/// Window DialogResult
		/// </summary>
		public bool? DialogResult
		{
			get { return _dialogResult; }
			private set { SetProperty(ref _dialogResult, value); }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sensor"></param>
		public EditSensorViewModel(Sensor sensor, IEnumerable<Sensor> sensors)
		{
			Sensor = new SensorViewModel(sensor);
			Sensors = sensors;

			OKCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						AppLog.Info("[EditSensor] OKCommand");
						if (Sensor.HasError.Value == true)
						{
							throw new ApplicationException("入力値に誤りがあります。");
						}

						// SetProperty raises PropertyChanged for DialogResult, and this is the
						// only place it is set to true.
						DialogResult = true;
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});
		}
	}
}
