/*
 * Polls App's clear and game over flags each frame to keep a two-state status, and turns "Tap"
 * actions into message box clicks during story mode.
 */
using UnityEngine;
using System.Collections.Generic;
using SylaRiaFramework;

/// <summary>
/// Switches to NONE while a clear or game over runs and back to MAIN after.
/// </summary>
public class MainController : MonoBehaviour
{
  public MainController_STATUS status;
  private MainController_STATUS oldStatus;

  void Start()
  {
    name = GetType().ToString();
    status = MainController_STATUS.MAIN;
    // Starting unequal to status means the first Update records a change.
    oldStatus = MainController_STATUS.NONE;
  }

  void Update()
  {
    switch (status)
    {
      case MainController_STATUS.NONE:
        // Runs on every NONE frame before the flags are checked, so the switch back to MAIN takes
        // effect that same frame.
        UpdateNONE();
        if (!App.isGameOverAnim && !App.isClearAnim)
        {
          status = MainController_STATUS.MAIN;
          return;
        }
        break;

      case MainController_STATUS.MAIN:
        if (App.isGameOverAnim || App.isClearAnim)
        {
          status = MainController_STATUS.NONE;
        }
        break;
    }
    if (status != oldStatus)
      oldStatus = status;
  }

  public void OnReceive(string action)
  {
    switch (action)
    {
      // Other action strings are ignored.
      case "Tap":
        if (App.isStoryModeAnim) App.isMesBoxClick = true;
        break;
    }
  }

  static Dictionary<string, int> kp;

  void UpdateNONE()
  {

  }

  public enum MainController_STATUS
  {
    NONE,
    MAIN
  }
}
