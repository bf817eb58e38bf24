// Stand-in for MvvmCross (MvvmCross.Plugin.Messenger): messenger. Publish delivers synchronously, on the publishing
// thread, to the live subscribers of exactly the message's runtime type. Main-thread subscriptions go through the
// main-thread dispatcher (posted to the UI thread on Android when published from another thread). Subscriptions are weak: they end when their token is collected or disposed.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, WeakReference<Action<object>>>> _subscriptions =
            new Dictionary<Type, Dictionary<Guid, WeakReference<Action<object>>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add<TMessage>(message => deliveryAction((TMessage)message));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add<TMessage>(message => OnMainThread(() => deliveryAction((TMessage)message)));

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken != null)
            {
                Remove(typeof(TMessage), subscriptionToken.Id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            var messageType = message.GetType();
            List<KeyValuePair<Guid, WeakReference<Action<object>>>> subscribers;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(messageType, out var forType))
                {
                    return;
                }
                subscribers = forType.ToList();
            }
            foreach (var subscriber in subscribers)
            {
                if (subscriber.Value.TryGetTarget(out var deliver))
                {
                    deliver(message);
                }
                else
                {
                    Remove(messageType, subscriber.Key);
                }
            }
        }

        /// <summary>
        /// Unlike the MvvmCross hub, adding or removing a subscription here publishes no
        /// MvxSubscriberChangeMessage.
        /// </summary>
        private MvxSubscriptionToken Add<TMessage>(Action<object> deliver)
        {
            var id = Guid.NewGuid();
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var forType))
                {
                    forType = new Dictionary<Guid, WeakReference<Action<object>>>();
                    _subscriptions[typeof(TMessage)] = forType;
                }
                forType[id] = new WeakReference<Action<object>>(deliver);
            }
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), deliver);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var forType))
                {
                    forType.Remove(id);
                }
            }
        }

        private static void OnMainThread(Action action)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            if (dispatcher != null)
            {
                dispatcher.RequestMainThreadAction(action, false);
            }
            else
            {
                action();
            }
        }
    }
}
