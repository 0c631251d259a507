/*
 * Online scene template record extended with a template_id property.
 */
using UnityEngine;

public class LocalSceneTPData : OnlineSceneTPData
{
    public int template_id { get; set; }
}
