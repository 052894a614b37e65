/*
 * Forwards a click to the object named InputManager as a SendMessage call with no argument, the
 * string param, or the integer p.
 */
using UnityEngine;

public class SendInputManager : MonoBehaviour {

  public string method;
  public string param = string.Empty;
  public bool isParam;
  public int p;

  public void OnClick () {
    GameObject InputMgr = GameObject.Find("InputManager");
    if(!isParam) {
      InputMgr.SendMessage(this.method);
    }else if(this.param != string.Empty){
      InputMgr.SendMessage(this.method, this.param);
    }else{
      InputMgr.SendMessage(this.method, this.p);
    }
  }
}
