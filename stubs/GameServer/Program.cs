// Plain stand-in for the game's server: runs StandInServer on 127.0.0.1:GAME_SERVER_PORT until killed.
using System;
using System.Threading;
static class Program {
  static void Main() {
    using var s = StandInServer.Start(int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out var p) ? p : 5080);
    Console.WriteLine("listening on " + s.Url);
    Thread.Sleep(Timeout.Infinite);
  }
}
