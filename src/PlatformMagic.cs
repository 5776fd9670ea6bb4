/*
 * Maps a Permission value to the matching PermissionHelper check and request. A permission that is
 * already granted runs on_granted at once. Otherwise the helper's result hook is set and a runtime
 * request is made, and the hook later runs on_granted or on_cancel. Internet has no case and
 * throws ArgumentOutOfRangeException.
 */
using UnityEngine;


public static class PlatformMagic
{
    public delegate void VoidDelagate();

    public enum Permission
    {
        GetAccounts,
        ExternalStorage,
        PhoneState,
        Internet
    }

    static PlatformMagic.VoidDelagate on_granted_failsafe;
    static PlatformMagic.VoidDelagate on_cancel_failsafe;

    public static void AskForPermission(PlatformMagic.Permission permission, PlatformMagic.VoidDelagate on_granted = null, PlatformMagic.VoidDelagate on_cancel = null)
    {
        Debug.Log("AskForPermission: " + permission);
        // Null callbacks become no-ops so the hooks below can call them without checks.
        if(on_granted == null){on_granted = delegate(){};}
        if(on_cancel == null){on_cancel = delegate(){};}

        switch (permission)
        {
            case PlatformMagic.Permission.GetAccounts:
            {
                var use = PermissionHelper.CheckGetAccounts();
                Debug.Log("Get Permission " + permission+": "+use);

                // Returns before any hook or request, so nothing is asked for a permission that is
                // already granted.
                if(use){on_granted();return;}

                // The lambda captures this call's callbacks, and the result bool picks which one
                // runs.
                PermissionHelper.OnGetAccounts = b =>
                {
                    if(b)on_granted();else on_cancel();
                };
                PermissionHelper.RequestGetAccounts();
                break;
            }

            case PlatformMagic.Permission.ExternalStorage:
            {
                var use = PermissionHelper.CheckWriteStorage();
                Debug.Log("Get Permission " + permission +": "+use);

                if(use){on_granted();return;}

                PermissionHelper.OnWriteStorage = b =>
                {
                    if(b)on_granted();else on_cancel();
                };
                PermissionHelper.RequestWriteStorage();
                break;
            }

            case PlatformMagic.Permission.PhoneState:
            {
                var use = PermissionHelper.CheckReadPhoneState();
                Debug.Log("Get Permission " + permission+": "+use);

                if(use){on_granted();return;}

                PermissionHelper.OnReadPhoneState = b =>
                {
                    if(b)on_granted();else on_cancel();
                };
                PermissionHelper.RequestReadPhoneState();
                break;
            }

            default:
                // Reached by Internet, the only value without a case.
                throw new System.ArgumentOutOfRangeException("unsupported permission");

        }

    }

    static PermissionHelper _p = null;
}
