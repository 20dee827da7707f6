/*
 * Provides Android helpers for a Unity app. AndroidCore builds a PermissionAndroid when it is
 * constructed and holds Java activity handles. DateCallback takes the date chosen in an Android
 * date picker dialog. PermissionAndroid checks and requests camera permission through Unity's
 * Permission API.
 */
using System;
using UnityEngine;
using UnityEngine.Android;

public class AndroidCore
{
    //  Android settings 
    public PermissionAndroid per {get;set;}
    public AndroidJavaObject activity {get;set;}
    public static AndroidJavaObject currentActivity {get;set;}
    public DateTime selectedDate { get; set; }
    public AndroidCore()
    {
        per = new PermissionAndroid();
    }
    public void GetImage()
    {

    }
 
}
public class DateCallback : AndroidJavaProxy
{
    public DateTime selectedDate { get; set; }
    public DateCallback() : base("android.app.DatePickerDialog$OnDateSetListener") { }
 
    /// <summary>
    /// AndroidJavaProxy matches Java interface calls to C# methods by name, so this name must stay
    /// exactly onDateSet even though it is private.
    /// </summary>
    private void onDateSet(AndroidJavaObject view, int year, int monthOfYear, int dayOfMonth)
    {
        // Android reports months as 0 to 11 while DateTime expects 1 to 12, so a pick of June
        // arrives as 5 and becomes month 6.
        this.selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
    }
}


public class PermissionAndroid 
{
    public PermissionCallbacks callbacks;
    public PermissionAndroid()
    {
        callbacks = new PermissionCallbacks();
    }

    public void PermissionGranted(string permissionName)
    {
        SelvoroLog.Log(permissionName + " PermissionCallbacks_PermissionGranted");
    }
    public void PermissionDenied(string permissionName)
    {
        SelvoroLog.Log(permissionName + " PermissionCallbacks_PermissionDenied");
    }


    public void GetCameraPermission()
    {
        // Skips the request when the camera permission is already granted.
        if (!CheckCameraPermission())
        {
            Permission.RequestUserPermission(Permission.Camera);
        }
      
    }
    public bool CheckCameraPermission()
    {
        return Permission.HasUserAuthorizedPermission(Permission.Camera);
      
    }
}
