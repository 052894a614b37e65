/*
 * Keeps a loading indicator visible while any caller holds a request. Show adds the caller to
 * requestList and, when it turns the indicator on, calls Pause on a TimePauser built from the
 * ManagerManager object. Hide removes all entries for that caller, and once the list is empty it
 * hides the indicator and calls Resume.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndicatorManager : MonoBehaviour {

	public GameObject indicator;
	public static IndicatorManager instance = null;

	List<GameObject> requestList = new List<GameObject>();
	TimePauser timePauser;
	private void Start () {
		if (instance != null) {
			Destroy (gameObject);
			return;
		} else {
			instance = this;
			DontDestroyOnLoad (gameObject);
		}

		indicator.SetActive (false);
	}

	private void Update () {
		if (requestList.Count <= 0) {
			indicator.SetActive (false);
			return;
		}

		foreach (GameObject obj in requestList.ToArray ()) {
			if (obj == null) {
				// Destroyed GameObjects compare equal to null in Unity, so Hide(null) drops their
				// entries.
				Hide (null);
			} else {
				Debug.Log ("list:" + (obj == null ? null : obj.name));
			}
		}
	}

	public bool ContainsObj(GameObject obj){
		return requestList.Contains (obj);
	}

	public void Show (GameObject obj) {
		requestList.Add (obj);
		if (timePauser == null) {
			timePauser = new TimePauser (new GameObject[] { GameObject.Find("ManagerManager") });
		}
		// Pause runs only when the indicator turns on, so several Show calls pause once.
		if (!indicator.activeSelf) {
			indicator.SetActive (true);
			timePauser.Pause ();
		}
	}

	public void Hide (GameObject obj) {
		if (requestList.Count <= 0) {
			return;
		}
		foreach (GameObject tmp in requestList) {
			Debug.Log ("list:" + (tmp == null ? null : tmp.name));
		}
		requestList.RemoveAll (res => res == obj);
		if (requestList.Count <= 0 && indicator.activeSelf) {
			indicator.SetActive (false);
			timePauser.Resume ();
		}
	}
}
