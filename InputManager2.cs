/*
 * Turns left mouse input into press, hold, release and off callbacks for the 2D collider under the
 * pointer, while the Start or Title scene is loaded. On press it raycasts, keeps the hit with the
 * lowest z in obj, and raises OnButtonDown. OnButtonUp fires only if the release raycast hits that
 * same object.
 */
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

public class InputManager2 : MonoBehaviour {

	public System.Action<GameObject> OnButtonDown;
	public System.Action<GameObject> OnButtonUp;
	public System.Action<GameObject> OnButtonOn;
	public System.Action OnButtonOff;

	public static InputManager2 instance = null;

	public GameObject obj;
	private string objectName = "InputManager";
	void Start () {

		if (instance != null) {
			Destroy (gameObject);
			return;
		} else {
			instance = this;
		}

		gameObject.name = objectName;
	}

	void Update () {
		// Any other scene destroys this object.
		if (Application.loadedLevelName != "Start" && Application.loadedLevelName != "Title") {
			Destroy (gameObject);
		}

		if (Input.GetMouseButtonDown (0)) {
			obj = null;
		
			//Rayを生成
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			Vector2 origin = ray.origin;
			Vector2 direction = ray.direction;

			// Rayの当たったオブジェクトの情報を格納する変数
			RaycastHit2D[] hits = Physics2D.RaycastAll(origin, direction,10.0f);
			for (int i = 0; i < hits.Length; i++) {
				if (hits[i]) {
					if (obj != null) {
						// A later hit with equal or greater z than the current pick is skipped.
						if (obj.transform.position.z <= hits [i].transform.position.z) {
							continue;
						}
					}
					obj = hits [i].collider.gameObject;
				}
			}
			if (obj) {
				if (OnButtonDown != null) {
					OnButtonDown (obj);
				}
			}

		}

		if (Input.GetMouseButton (0)) {
			if (obj != null) {
				if (OnButtonOn != null) {
					OnButtonOn (obj);
				}
			}
		} else {
			// Fires every frame the button is not held, not only once on release.
			if (OnButtonOff != null) {
				OnButtonOff ();
			}
		}

		if (Input.GetMouseButtonUp (0)) {
			if (obj) {
				Ray ray2 = Camera.main.ScreenPointToRay(Input.mousePosition);
				Vector2 origin2 = ray2.origin;
				Vector2 direction2 = ray2.direction;

				// Rayの当たったオブジェクトの情報を格納する変数
				RaycastHit2D[] hits = Physics2D.RaycastAll (origin2, direction2, 10.0f);
				for (int i = 0; i < hits.Length; i++) {
					if (hits [i] && obj == hits [i].collider.gameObject) {
						if (OnButtonUp != null) {
							OnButtonUp (obj);
						}
					}
				}
				// Cleared on release, so OnButtonOn stops until the next press picks a new object.
				obj = null;
			}
		}
	}
}
