using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class MNIOSAlert : MonoBehaviour {
	
	string title = string.Empty; 			//alert title 
	string message = string.Empty;  		//alert message 
	IEnumerable<string> actions;  			//alert buttons captions
	public System.Action<string> OnComplete = delegate { };  //callback, triggered when one of the alert buttons pressed

	public static MNIOSAlert Create(string title, string message, IEnumerable<string> actions) { 
		 
		var go = new GameObject("IOSPopUp");
	 	var inst = go.AddComponent<MNIOSAlert>();
	 	inst.title = title; 
	 	inst.message = message;
	 	inst.actions = actions; 
		    
		return inst;
	}

	/// <summary>
	/// Captions are joined with "|" and no leading separator, so "OK", "Cancel" becomes
	/// "OK|Cancel". An empty list sends an empty string.
	/// </summary>
	public void Show() {
		 
		var sb = new StringBuilder();
		// actions is first read here, not in Create, so it must be non-null by the time Show runs.
		var e = actions.GetEnumerator();
		if(e.MoveNext()) {
			sb.Append(e.Current);
		}		
		while(e.MoveNext()) {
			sb.Append("|");
			sb.Append(e.Current);
		}
		
		MNIOSNative.showMessage(title, message, sb.ToString());
	}

	//This method triggered from native IOS code 
	public void onPopUpCallBack(string result) {
		OnComplete(result);
		// Removing the object after the callback means each alert reports one result and this
		// instance is never reused.
		Destroy(gameObject);
	}

}
