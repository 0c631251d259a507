// Replacement for PureMVC (Standard for C#, the 2008-2012 API shape): Facade, Notifier, Proxy, Mediator, Notification.
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Notification : INotification
    {
        /// <summary>
        /// There is only a name-and-body constructor and no Type here; PureMVC's Notification also
        /// has a name-only constructor and a type argument.
        /// </summary>
        public Notification(string name, object body) { Name = name; Body = body; }
        public string Name { get; private set; }
        public object Body { get; set; }
    }

    public class Facade : IFacade
    {
        static IFacade instance;
        readonly Dictionary<string, IProxy> proxies = new Dictionary<string, IProxy>();
        readonly Dictionary<string, IMediator> mediators = new Dictionary<string, IMediator>();
        readonly Dictionary<string, List<IMediator>> observers = new Dictionary<string, List<IMediator>>();

        public static IFacade Instance {
            get { return instance ?? (instance = new Facade()); }
        }

        // a proxy registered under a name already used replaces the earlier one
        public void RegisterProxy(IProxy proxy) {
            IProxy old;
            // Here the replaced proxy gets OnRemove; PureMVC's Model just overwrites the entry
            // without calling it.
            if (proxies.TryGetValue(proxy.ProxyName, out old)) old.OnRemove();
            proxies[proxy.ProxyName] = proxy;
            proxy.OnRegister();
        }

        public IProxy RetrieveProxy(string proxyName) {
            IProxy proxy;
            return proxies.TryGetValue(proxyName, out proxy) ? proxy : null;
        }

        public void RegisterMediator(IMediator mediator) {
            if (mediators.ContainsKey(mediator.MediatorName)) return;
            mediators[mediator.MediatorName] = mediator;
            IList<string> interests = mediator.ListNotificationInterests();
            if (interests != null) {
                foreach (string name in interests) {
                    List<IMediator> list;
                    if (!observers.TryGetValue(name, out list)) observers[name] = list = new List<IMediator>();
                    list.Add(mediator);
                }
            }
            mediator.OnRegister();
        }

        public IMediator RemoveMediator(string mediatorName) {
            IMediator mediator;
            if (!mediators.TryGetValue(mediatorName, out mediator)) return null;
            mediators.Remove(mediatorName);
            foreach (List<IMediator> list in observers.Values) list.Remove(mediator);
            mediator.OnRemove();
            return mediator;
        }

        public bool HasMediator(string mediatorName) {
            return mediators.ContainsKey(mediatorName);
        }

        public void SendNotification(string notificationName) {
            SendNotification(notificationName, null);
        }

        /// <summary>
        /// Only mediators hear notifications here; this facade has no command mapping, unlike
        /// PureMVC's Facade.
        /// </summary>
        public void SendNotification(string notificationName, object body) {
            List<IMediator> list;
            if (!observers.TryGetValue(notificationName, out list)) return;
            INotification note = new Notification(notificationName, body);
            // a copy: handlers may register or remove mediators
            foreach (IMediator mediator in list.ToArray()) {
                if (mediators.ContainsValue(mediator)) mediator.HandleNotification(note);
            }
        }
    }

    public class Notifier
    {
        protected IFacade Facade {
            get { return PureMVC.Patterns.Facade.Instance; }
        }

        public virtual void SendNotification(string notificationName) {
            Facade.SendNotification(notificationName);
        }

        public virtual void SendNotification(string notificationName, object body) {
            Facade.SendNotification(notificationName, body);
        }
    }

    public class Proxy : Notifier, IProxy
    {
        public const string NAME = "Proxy";

        public Proxy(string proxyName) { ProxyName = proxyName ?? NAME; }

        public string ProxyName { get; protected set; }
        public virtual void OnRegister() { }
        public virtual void OnRemove() { }
    }

    public class Mediator : Notifier, IMediator
    {
        public const string NAME = "Mediator";

        public Mediator(string mediatorName) { MediatorName = mediatorName ?? NAME; }

        public string MediatorName { get; protected set; }
        public virtual IList<string> ListNotificationInterests() { return new List<string>(); }
        public virtual void HandleNotification(INotification notification) { }
        public virtual void OnRegister() { }
        public virtual void OnRemove() { }
    }
}
