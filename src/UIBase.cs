/*
 * Base for pop-up panels. Close goes through PopUpMgr; destruction logs an error unless
 * _removedByInternal was set, then runs CloseCallback.
 */
using UnityEngine;
using System;

public class UIBase: MonoBehaviour {
    // 不可主动掉Destroy
    public bool _removedByInternal = false;
    public Action<UIBase> CloseCallback;

    public void Close() {
        PopUpMgr.getInstance().Close(this);
    }

    public virtual void OnDestroy(){
        if(!this._removedByInternal){
            Debug.LogError("不可主动执行Destroy");
        }
        if(CloseCallback != null){
            CloseCallback(this);
        }
    }
}
