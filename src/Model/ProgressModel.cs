/*
 * Runs a job supplied by the caller on the thread pool and returns how it ended as a
 * ProgressResult rather than throwing. Do must be set before Run is called. Each Run creates a new
 * CancellationTokenSource and passes it to Do, and Cancel signals the source from the latest Run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ConfigEditor.ViewModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace ConfigEditor.Model
{
    public class ProgressModel : ObservableObject
    {
        private ManualResetEvent _wait = new ManualResetEvent(false);
        private CancellationTokenSource _cts;

        /// <summary>
        /// 単純メッセージボックス
        /// </summary>
        public Action<string> ShowSimpleMessageBox { get; set; }

        public Func<CancellationTokenSource, Task> Do { get; set; }

        public class ProgressResult
        {
            public enum ProgressResults
            {
                Success,
                Error,
                Cancel
            }
            public ProgressResults Result { get; set; }
            public Exception Exception { get; set; }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public void Cancel() {
            // Before the first Run, _cts is null, so the call does nothing. The job only stops
            // where Do checks the token.
            this._cts?.Cancel();
            this.IsBusy = true;
        }

        public async Task<ProgressResult> Run()
        {
            // A fresh source on every Run means a cancel from an earlier run does not carry over.
            this._cts = new CancellationTokenSource();
            return await Task.Run(async () => {
                try {
                    await this.Do(this._cts);
                    return new ProgressResult() { Result = ProgressResult.ProgressResults.Success };
                } catch (OperationCanceledException) {
                    return new ProgressResult() { Result = ProgressResult.ProgressResults.Cancel };
                } catch (Exception e) {
                    // Every other exception comes back as Error with the exception attached. That
                    // includes the NullReferenceException raised when Do is unset.
                    return new ProgressResult() { Result = ProgressResult.ProgressResults.Error, Exception = e };
                } finally {
                    _wait.Set();
                }
            });
        }
    }
}
