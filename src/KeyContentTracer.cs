/*
 * Debug overlay that mirrors logged values onto a Text on the same object. Keyed entries are
 * overwritten in place, plain messages accumulate, and every change rebuilds the whole text and
 * also writes to the Unity console. The static methods work without an instance present, and then
 * they only log to the console.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class KeyContentTracer : MonoBehaviour{
    private static KeyContentTracer instance;
    private Text field;
    private string fieldValue;
    private List<string> keys = new List<string>();
    private Dictionary<string, string> data = new Dictionary<string, string>();
    private List<string> msgs = new List<string>();

    private void Awake(){
        instance = this;
        field = this.GetComponent<Text>();
    }

    public static KeyContentTracer getInstance() {
        return instance;
    }

    /// <summary>
    /// With clear true, the key is removed and nothing is logged. For example, trace("fps", 60)
    /// followed by trace("fps", 58) leaves the single line fps:58.
    /// </summary>
    public static void trace(string key, object content, bool clear = false) {
        if(instance != null){
            instance._trace(key, content, clear);
        }
        if(!clear){
            Debug.Log(key + ":" + content);
        }
    }

    public static void trace(object content) {
        if(instance != null){
            instance.msgs.Add(content == null ? "null" : content.ToString());
            instance.updateField();
        }
        Debug.Log(content == null ? "null" : content.ToString());
    }

    private void _trace(string key, object content, bool clear = false) {
        if(clear){
            if(data.ContainsKey(key)){
                data.Remove(key);
                keys.Remove(key);
            }
        }else{
            if(!data.ContainsKey(key)){
                keys.Add(key);
                keys.Sort();
            }
            data[key] = content == null ? "null" : content.ToString();
        }
        
        updateField();
    }

    /// <summary>
    /// Rebuilds from scratch: keyed lines come first in dictionary enumeration order, then messages
    /// in insertion order, each ending in a newline.
    /// </summary>
    private void updateField() {
        fieldValue = string.Empty;
        foreach(var keyData in data) {
            fieldValue += keyData.Key + ":" + keyData.Value + "\n";
        }
        foreach(var msg in msgs) {
            fieldValue += msg + "\n";
        }

        if(field != null){
            field.text = fieldValue;
        }
    }

    public void Clear() {
        keys.Clear();
        data.Clear();
        msgs.Clear();
        updateField();
    }
}
