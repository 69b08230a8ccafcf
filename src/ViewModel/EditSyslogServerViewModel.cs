/*
 * Handles the modal dialog that edits one syslog server entry. The constructor wraps the given
 * SyslogServer in a SyslogServerViewModel for binding and keeps the sequence of all servers. When
 * OK is pressed the click is logged, and the wrapper's HasError flag decides the outcome. With
 * errors an ApplicationException is thrown inside the try and passed to DialogHelper's error
 * handler, leaving DialogResult false; without errors DialogResult is set to true.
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
	class EditSyslogServerViewModel : ObservableObject, IModalDialogViewModel
	{
		EditSyslogServerModel _model = new EditSyslogServerModel();
		bool? _dialogResult = false;

		/// <summary>
		/// 入力データ
		/// </summary>
		public SyslogServerViewModel Syslog { get; private set; }

		/// <summary>
		/// Syslog サーバー
		/// </summary>
		public IEnumerable<SyslogServer> Syslogs { get; private set; }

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
		/// <param name="syslogServer"></param>
		public EditSyslogServerViewModel(SyslogServer syslogServer, IEnumerable<SyslogServer> syslogServers)
		{
			Syslog = new SyslogServerViewModel(syslogServer);
			Syslogs = syslogServers;

			OKCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						AppLog.Info("[EditSyslogServer] OKCommand");
						if (Syslog.HasError.Value == true)
						{
							throw new ApplicationException("入力値に誤りがあります。");
						}
						// Reached only when validation passed.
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
