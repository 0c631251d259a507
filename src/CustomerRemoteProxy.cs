/*
 * Remote customer proxy configured with the same notification names that CustomerProxy sends.
 */
using UnityEngine;

public class CustomerRemoteProxy : RemoteProxy<CustomerData>
{
    public const string NAME = "CustomerRemoteProxy";

    public CustomerRemoteProxy() : base(NAME)
    {
        addedNoteName = "addCustomer";
        modifiedNoteName = "changeCustomer";
        deletedNoteName = "deleteCustomer";
    }
}
