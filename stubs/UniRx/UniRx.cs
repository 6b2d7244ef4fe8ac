// Stand-in for UniRx: the stand-in server answers at once on the asking thread, which is the main thread here,
// so notifications pass straight on.
using System;

namespace UniRx {
    public static class MainThreadExtensions {
        /// <summary>
        /// Returns the source as is; UniRx instead delivers notifications through its main-thread
        /// scheduler.
        /// </summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source;
    }
}
