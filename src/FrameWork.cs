/*
 * Keeps one shared modal overlay visible while any caller flag is registered. Each flag is stored
 * once, and the overlay is hidden only after the last flag is removed, so two callers using
 * different flags must both close it. Awake publishes the instance statically.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class FrameWork : MonoBehaviour {
    public static FrameWork Instace;
    public GameObject commonModal;
    private List<string> modalFlags = new List<string>();

    public void Awake() {
        Instace = this;
    }

    public void DisplayCommonModal(string flag) {
        if(!modalFlags.Contains(flag)) {
            modalFlags.Add(flag);
        }
        if(!commonModal.activeInHierarchy) {
            commonModal.SetActive(true);
        }
    }

    public void CloseCommonModal(string flag) {
        int index = modalFlags.IndexOf(flag);
        if(index != -1) {
            modalFlags.RemoveAt(index);
        }
        if(modalFlags.Count == 0) {
            commonModal.SetActive(false);
        }
    }
}
