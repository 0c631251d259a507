using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;

/// <summary>
/// A MonoBehaviour that is also a PureMVC mediator. Subclasses call Init(name) to register and
/// override the two notification methods; the mediator is removed again when the object is
/// destroyed, so a new instance can register under the same name.
/// </summary>
public class MediatorBehaviour : MonoBehaviour, IMediator {
    private string mediatorName;
    private bool registered = false;

    protected IFacade facade {
        get { return PureMVC.Patterns.Facade.Instance; }
    }

    public string MediatorName {
        get { return mediatorName; }
    }

    protected void Init(string mediatorName) {
        this.mediatorName = mediatorName;
        facade.RegisterMediator(this);
    }

    public virtual IList<string> ListNotificationInterests() {
        return new List<string>();
    }

    public virtual void HandleNotification(INotification notification) {
    }

    void IMediator.OnRegister() {
        registered = true;
    }

    void IMediator.OnRemove() {
        registered = false;
    }

    protected virtual void OnDestroy() {
        if (registered) {
            facade.RemoveMediator(mediatorName);
        }
    }
}
