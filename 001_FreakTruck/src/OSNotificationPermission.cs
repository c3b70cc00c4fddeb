/*
 * Lists notification permission states; NotDetermined is zero, so it is the default value.
 */
using UnityEngine;

public enum OSNotificationPermission {
   NotDetermined,
   Authorized,
   Denied
}
