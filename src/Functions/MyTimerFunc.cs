/*
 * Repeating timer that runs a callback on the UI thread at each interval until stopped. Start
 * hands the current cancellation source to its Device.StartTimer loop. Stop atomically swaps in a
 * fresh source and cancels the old one, so every timer started before Stop ends, while later Start
 * calls run under the new source.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace dentatsukun.Functions
{
    public class MyTimerFunc
    {
        /// <summary>
        /// One per instance, so Stop ends only the timers this instance started.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly TimeSpan _timeSpan;
        private readonly Action _callback;

        public MyTimerFunc(TimeSpan timeSpan, Action callback)
        {
            _timeSpan = timeSpan;
            _callback = callback;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Start()
        {
            //タイマーを始める際のトークンを作っておく
            var ct = _cancellationTokenSource;

            //デバイスでタイマーを開始
            Device.StartTimer(_timeSpan, () =>
            {
                // この時点でTimer処理がキャンセルされているのならここで処理を終了する
                if (ct.IsCancellationRequested)
                {
                    // Returning false stops Device.StartTimer from rescheduling, so a Stop takes
                    // effect at the next tick rather than at once.
                    return false;
                }

                // もしキャンセル要求が出ていないのならUIスレッドでコールバックを実行する
                Device.BeginInvokeOnMainThread(() => _callback());

                // 繰り返し
                return true;
            });
        }

        public void Stop()
        {
            // アトミックにNewとCancelを行う
            var current = Interlocked.Exchange(
                ref _cancellationTokenSource,
                new CancellationTokenSource()
            );
            current.Cancel();
        }
    }
}
