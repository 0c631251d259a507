/*
 * Plain record of one customer row, with one settable property per table column.
 */
using UnityEngine;

public class CustomerData : IRemoteData
{
    public int id { get; set; }
    public string name { get; set; }
    public string telephone { get; set; }
    public string saler { get; set; }
    public string community { get; set; }
    public string comments { get; set; }
}
