// Replacement for PureMVC (Standard for C#, the 2008-2012 API shape): the interfaces the app uses.
using System.Collections.Generic;

namespace PureMVC.Interfaces
{
    /// <summary>
    /// This stub's notification has no Type, unlike PureMVC's INotification, which has one.
    /// </summary>
    public interface INotification
    {
        string Name { get; }
        object Body { get; set; }
    }

    public interface IProxy
    {
        string ProxyName { get; }
        void OnRegister();
        void OnRemove();
    }

    public interface IMediator
    {
        string MediatorName { get; }
        IList<string> ListNotificationInterests();
        void HandleNotification(INotification notification);
        void OnRegister();
        void OnRemove();
    }

    public interface IFacade
    {
        void RegisterProxy(IProxy proxy);
        IProxy RetrieveProxy(string proxyName);
        void RegisterMediator(IMediator mediator);
        IMediator RemoveMediator(string mediatorName);
        bool HasMediator(string mediatorName);
        void SendNotification(string notificationName);
        void SendNotification(string notificationName, object body);
    }
}
