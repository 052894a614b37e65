/*
 * Copies the assigned main camera's position onto this object every frame, if one is set.
 */
using UnityEngine;

public class SubCameraController : MonoBehaviour {

  public GameObject mainCamera;

  void Start () {
  }
  
  void Update () {
    if(this.mainCamera == null) return;
    this.transform.position = this.mainCamera.transform.position;
  }
}
