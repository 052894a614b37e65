/*
 * A singleton that survives scene loads; when DidReceiveMemoryWarning is called, it logs the
 * message, forces a garbage collection and unloads unused assets.
 */
using UnityEngine;
using SylaRiaFramework;

public class MemoryManager : MonoBehaviour
{
	public static MemoryManager instance = null;  // これでどこからでも参照できる
	
	public void Start () {
		if (instance != null) {
			Destroy (gameObject);
			return;
		} else {
			instance = this;
			DontDestroyOnLoad (gameObject);
		}
		this.gameObject.name = "MemoryManager";
	}

	public void DidReceiveMemoryWarning(string message)
	{
		Debug.Log ("" + message);
		
		// メモリを解放する処理（特に画像などの参照破棄）
		System.GC.Collect();
		
		// 使われていないアセットをアンロード
		Resources.UnloadUnusedAssets();
	}
}
