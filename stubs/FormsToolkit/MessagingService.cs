// Stands in for FormsToolkit's MessagingService: a keyed publish/subscribe; a handler subscribed under a key with payload type T gets each SendMessage<T> on that key, in the sender's thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FormsToolkit
{
    public interface IMessagingService
    {
        void Subscribe(string message, Action<IMessagingService> callback);
        void Subscribe<T>(string message, Action<IMessagingService, T> callback);
        void Unsubscribe(string message);
        void Unsubscribe<T>(string message);
        void SendMessage(string message);
        void SendMessage<T>(string message, T payload);
    }

    public class MessagingService : IMessagingService
    {
        public static IMessagingService Current { get; } = new MessagingService();

        // A null type marks a subscription without payload.
        readonly List<(string Key, Type Type, Delegate Callback)> subscriptions = new List<(string, Type, Delegate)>();

        public void Subscribe(string message, Action<IMessagingService> callback) => Add(message, null, callback);

        public void Subscribe<T>(string message, Action<IMessagingService, T> callback) => Add(message, typeof(T), callback);

        public void Unsubscribe(string message) => Remove(message, null);

        public void Unsubscribe<T>(string message) => Remove(message, typeof(T));

        public void SendMessage(string message)
        {
            foreach (Action<IMessagingService> callback in Find(message, null))
                callback(this);
        }

        public void SendMessage<T>(string message, T payload)
        {
            foreach (Action<IMessagingService, T> callback in Find(message, typeof(T)))
                callback(this, payload);
        }

        void Add(string key, Type type, Delegate callback)
        {
            lock (subscriptions) subscriptions.Add((key, type, callback));
        }

        void Remove(string key, Type type)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Key == key && s.Type == type);
        }

        // A copy, so that a handler may subscribe or unsubscribe while the message is delivered.
        List<Delegate> Find(string key, Type type)
        {
            lock (subscriptions) return subscriptions.Where(s => s.Key == key && s.Type == type).Select(s => s.Callback).ToList();
        }
    }
}
