/*
 * Wraps up to three optional delegates in an IObserver, so that pushed values, errors and
 * completion are passed to those callbacks.
 */
namespace Torritix.RENLABEX.Client.Platinum
{
    using System;

    internal class Observer<Message> : IObserver<Message>
    {
        private readonly Action<Message> _onNext;
        private readonly Action<Exception> _onError;
        private readonly Action _onCompleted;

        /// <summary>
        /// Both shorter constructors chain to the three-argument one, which leaves each callback
        /// not supplied as null.
        /// </summary>
        public Observer(Action<Message> onNext) : this(onNext, onError: null) { }

        public Observer(Action<Message> onNext, Action<Exception> onError) : this(onNext, onError, onCompleted: null) { }

        public Observer(Action<Message> onNext, Action<Exception> onError, Action onCompleted)
        {
            _onNext = onNext;
            _onError = onError;
            _onCompleted = onCompleted;
        }

        /// <summary>
        /// Each notification method does nothing, rather than throwing, when its callback is null.
        /// </summary>
        public void OnCompleted()
        {
            _onCompleted?.Invoke();
        }

        public void OnError(Exception error)
        {
            _onError?.Invoke(error);
        }

        public void OnNext(Message value)
        {
            _onNext?.Invoke(value);
        }
    }
}
