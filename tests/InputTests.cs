/*
 * Exercises InputManager2's touch dispatch and its single-instance rule, SendInputManager's
 * forwarding of clicks by method name, the routing of memory warnings, and how an ad request is
 * built. Rec is a receiver component whose private methods are reached only through SendMessage,
 * and it records each call in order. Box places a square 2D collider at a world position whose z
 * decides which collider is hit first. Title resets the world and loads the Title scene until
 * InputManager2.instance exists.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using GoogleMobileAds.iOS;
using UnityEngine;
using Xunit;

public class Rec : MonoBehaviour
{
  public List<string> got = new();
  void Plain() => got.Add("plain");
  void Str(string s) => got.Add("str " + s);
  void Num(int n) => got.Add("num " + n);
}

public class InputTests
{
  /// <summary>
  /// The collider is square with the given side length.
  /// </summary>
  static GameObject Box(string name, float x, float y, float z, float size)
  {
    var g = new GameObject(name);
    g.transform.position = new Vector3(x, y, z);
    g.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
    return g;
  }

  static void Title() { World.Fresh(); World.Load("Title", () => InputManager2.instance); }

  [Fact]
  public void TapReportsFrontColliderDownOnOffAndUpOnlyWhenReleasedOverIt()
  {
    Title();
    var im = InputManager2.instance;
    var ev = new List<string>();
    im.OnButtonDown = g => ev.Add("down " + g.name);
    im.OnButtonOn = g => ev.Add("on " + g.name);
    im.OnButtonOff = () => ev.Add("off");
    im.OnButtonUp = g => ev.Add("up " + g.name);
    var front = Box("front", 10, 20, 1, 40);
    Box("back", 10, 20, 5, 100);
    // The screen point lands on both boxes. The one at z 1 wins over the one at z 5, and a full
    // tap reports down, on, off and up in that order.
    Host.Tap(330, 588);
    Assert.Equal(new[] { "down front", "on front", "off", "up front" }, ev);

    // A tap that hits no collider reports off twice and never down, on or up.
    ev.Clear(); Host.Frame(); Host.Tap(0, 0);
    Assert.Equal(new[] { "off", "off" }, ev);

    ev.Clear();
    // The on handler moves the box away from the touch, so the release is no longer over it and no
    // up follows.
    im.OnButtonOn = g => { ev.Add("on " + g.name); front.transform.position = new Vector3(300, 0, 1); };
    Host.Tap(330, 588);
    Assert.Equal(new[] { "down front", "on front", "off" }, ev);

    // Listed after the back box and in front only through its parent's z: it alone gets the press.
    ev.Clear(); im.OnButtonOn = g => ev.Add("on " + g.name);
    var parent = new GameObject("parent");
    parent.transform.position = new Vector3(0, 0, -10);
    // The child alone receives all four events, while front and back get none.
    Box("child", 10, 20, -2, 40).transform.SetParent(parent.transform);
    Host.Tap(330, 588);
    Assert.Equal(new[] { "down child", "on child", "off", "up child" }, ev);
  }

  [Fact]
  public void SecondInputManagerGoesAndOneOutsideTitleRemovesItself()
  {
    Title();
    var first = InputManager2.instance;
    // A second instance made while one exists is gone within two frames. The first keeps its
    // object and the name "InputManager".
    var copy = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/InputManager"));
    Host.Frames(2);
    Assert.False(copy);
    Assert.True(first && first.name == "InputManager");

    World.Load("Main", () => Application.loadedLevelName == "Main");
    // In Main, even a single new instance removes itself.
    var lone = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/InputManager"));
    Host.Frames(2);
    Assert.False(lone);
  }

  [Fact]
  public void ClickForwardsMethodAloneWithStringOrWithInt()
  {
    Title();
    var rec = GameObject.Find("InputManager").AddComponent<Rec>();
    var send = new GameObject("Button").AddComponent<SendInputManager>();
    // While isParam is false, param is ignored and the method is called with no argument.
    send.method = "Plain"; send.param = "x";
    send.SendMessage("OnClick");
    send.method = "Str"; send.isParam = true;
    send.SendMessage("OnClick");
    // With isParam set but param empty, the int p is passed instead of a string.
    send.method = "Num"; send.param = string.Empty; send.p = 7;
    send.SendMessage("OnClick");
    Assert.Equal(new[] { "plain", "str x", "num 7" }, rec.got);
  }

  [Fact]
  public void MemoryWarningReachesMemoryManagerInTitleAndAfterSceneChange()
  {
    Title();
    // Delivery is by object name, and the second warning arrives after Main loads, so
    // MemoryManager is still there after the scene change.
    Host.Send("MemoryManager", "DidReceiveMemoryWarning", "low memory 1");
    World.Load("Main", () => Application.loadedLevelName == "Main");
    Host.Send("MemoryManager", "DidReceiveMemoryWarning", "low memory 2");
    Assert.True(World.Logged("low memory 1") && World.Logged("low memory 2"));
  }

  [Fact]
  public void AdRequestCarriesSetFieldsAndAlwaysTheAgent()
  {
    World.Fresh();
    // The birthday carries a time of day, which the built request drops to the date alone.
    var full = Externs.GetRequest(Utils.BuildAdRequest(new AdRequest {
      Keywords = { "a", "b" }, TestDevices = { "dev" }, Birthday = new DateTime(1990, 4, 5, 13, 30, 0),
      Gender = Gender.Female, TagForChildDirectedTreatment = false, Extras = { ["k"] = "v" } }));
    Assert.Equal(new[] { "a", "b" }, full.Keywords);
    Assert.Equal(new[] { "dev" }, full.TestDevices);
    Assert.Equal(new DateTime(1990, 4, 5), full.Birthday);
    Assert.Equal(Gender.Female, full.Gender);
    Assert.False(full.TagForChildDirectedTreatment);
    Assert.Equal("v", full.Extras["k"]);
    Assert.Equal("unity-3.0.3", full.RequestAgent);

    // Fields left unset come back null and collections come back empty, but the request agent is
    // filled in anyway.
    var empty = Externs.GetRequest(Utils.BuildAdRequest(new AdRequest()));
    Assert.True(empty.Birthday == null && empty.Gender == null && empty.TagForChildDirectedTreatment == null);
    Assert.True(empty.Keywords.Count + empty.TestDevices.Count + empty.Extras.Count == 0);
    Assert.Equal("unity-3.0.3", empty.RequestAgent);
  }
}
