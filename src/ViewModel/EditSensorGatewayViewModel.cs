/*
 * Backs the modal dialog for editing one sensor gateway. The constructor wraps the given gateway
 * in a SensorGatewayViewModel, whose properties stay synchronized with that gateway, and keeps the
 * full gateway list for the dialog's bindings. The OK command reads the wrapper's combined
 * HasError flag. It then either reports an input error through the shared error handler or sets
 * DialogResult to true.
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
	class EditSensorGatewayViewModel : ObservableObject, IModalDialogViewModel
	{
		EditSensorGatewayModel _model = new EditSensorGatewayModel();
		/// <summary>
		/// Stays false until OK passes validation, so a dialog closed any other way reports false.
		/// </summary>
		bool? _dialogResult = false;

		/// <summary>
		/// 入力データ
		/// </summary>
		public SensorGatewayViewModel SensorGateway { get; private set; }

		/// <summary>
		/// センサーゲートウェイ
		/// </summary>
		public IEnumerable<SensorGateway> SensorGateways { get; private set; }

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
		/// <param name="sensorGateway"></param>
		public EditSensorGatewayViewModel(SensorGateway sensorGateway, IEnumerable<SensorGateway> sensorGateways)
		{
			SensorGateway = new SensorGatewayViewModel(sensorGateway);
			SensorGateways = sensorGateways;

			OKCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						AppLog.Info("[EditSensorGateway] OKCommand");
						if (SensorGateway.HasError.Value == true)
						{
							throw new ApplicationException("入力値に誤りがあります。");
						}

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
