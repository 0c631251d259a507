/*
 * Declares a contract requiring an integer id that can be read and set.
 */
using UnityEngine;

public interface IRemoteData
{
    int id { get; set; }
}
