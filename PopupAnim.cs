/*
 * Plays this object's "NotBuy" animator state when NotBuyAnim is called.
 */
using UnityEngine;

public class PopupAnim : MonoBehaviour {

  private Animator animator;

  void Start () {
    this.animator = this.GetComponent<Animator>();
  }

  public void NotBuyAnim () {
    this.animator.Play("NotBuy");
  }
}
