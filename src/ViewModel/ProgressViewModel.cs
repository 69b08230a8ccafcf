/*
 * Runs a ProgressModel job behind a modal progress dialog, with IsBusy mirroring the model's
 * IsBusy. When the window's Loaded command fires, the job is awaited. A failure, whether thrown or
 * returned in the result's Exception, goes to the shared error handler, and the finally block then
 * sets DialogResult to true in every case. Cancel only asks the model to stop; DialogResult
 * changes only after Run has returned.
 */
using System;
using ConfigEditor.Model;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using MvvmDialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ConfigEditor.ViewModel
{
	public class ProgressViewModel : ObservableObject, IModalDialogViewModel
	{
		/// <summary>
		/// 処理中か
		/// </summary>
		public ReactiveProperty<bool> IsBusy { get; private set; }

		/// <summary>
		/// Loadedコマンド
		/// </summary>
		public ReactiveCommand LoadedCommand { get; private set; }

		/// <summary>
		/// Cancel ボタンコマンド
		/// </summary>
		public ReactiveCommand CancelCommand { get; private set; }

		bool? _dialogResult = false;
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
		/// <param name="model"></param>
		public ProgressViewModel(ProgressModel model)
		{
			// Passing true makes the stream start with the model's current IsBusy value instead of
			// waiting for the next change.
			IsBusy = model.ObserveProperty(x => x.IsBusy, true)
				.ToReactiveProperty();

			LoadedCommand = new ReactiveCommand()
				.WithSubscribe(async () =>
				{
					try
					{
						AppLog.Info("[Progress] Loaded");

						var result = await model.Run();
						if (result.Exception != null)
						{
							throw result.Exception;
						}
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
					finally
					{
						DialogResult = true;
					}
				});

			CancelCommand = new ReactiveCommand()
				.WithSubscribe(() =>
				{
					try
					{
						model.Cancel();
					}
					catch (Exception ex)
					{
						DialogHelper.Instance.ErrorHandler(this, ex);
					}
				});
		}
	}
}
