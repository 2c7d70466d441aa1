using System;
using System.Collections.Generic;

namespace FME.Common.Utility.Mediator
{
    public enum MediatorTopic
    {
        StatusMessage,
    };

    /// <summary>
    /// One shared instance passes messages between the library and its caller. NotifyColleagues
    /// hands each message to every callback registered for its topic, on the calling thread.
    /// </summary>
    public class Mediator
    {
        private static Mediator _instance = new Mediator();

        private Dictionary<MediatorTopic, List<Action<object>>> _colleagues;

        private Mediator()
        {
            _colleagues = new Dictionary<MediatorTopic, List<Action<object>>>();
        }

        public static Mediator Instance { get { return _instance; } }

        public void Register(MediatorTopic topic, Action<object> callback)
        {
            lock (_colleagues)
            {
                List<Action<object>> callbacks;
                if (!_colleagues.TryGetValue(topic, out callbacks))
                {
                    callbacks = new List<Action<object>>();
                    _colleagues.Add(topic, callbacks);
                }
                callbacks.Add(callback);
            }
        }

        public void NotifyColleagues(MediatorTopic topic, object args)
        {
            List<Action<object>> callbacks;

            // The callbacks are copied under the lock and called outside it, so a caller may
            // register from another thread, or from within a callback, while messages go out.
            lock (_colleagues)
            {
                if (!_colleagues.TryGetValue(topic, out callbacks))
                {
                    return;
                }
                callbacks = new List<Action<object>>(callbacks);
            }

            foreach (Action<object> callback in callbacks)
            {
                callback(args);
            }
        }
    }
}
