/*
 * Reports a connection whenever Unity's reachability is anything but NotReachable.
 */
using UnityEngine;

public static class InternetManager
{
	public static bool CheckInternetConnection()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
			return false;
		return true;
	}
}
