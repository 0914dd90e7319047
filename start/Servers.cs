// The game's servers for the start: the game-server stand-in (stubs/GameServer) on loopback and free ports, keeping
// what it stores under the temp folder beside the player's files; the client is pointed at it through settings, as a
// device's settings would point it: WWW resolves the HTTP server's host to the stand-in, and the PvP host and port are
// the settings that PvpManager reads.
using System;
using System.IO;
using System.Net;
using UnityEngine;

public static partial class Program
{
    static GameServer StartGameServer()
    {
        var server = new GameServer(Path.Combine(Path.GetTempPath(), "unity-standin", "server"), Path.Combine(EngineHost.ResourcesPath, "Data", "Json", NativePlugin.GetLanguage()));
        EngineHost.Hosts[new Uri(SocialStats.SERVER_URL).Host] = IPAddress.Loopback + ":" + server.HttpPort;
        PlayerPrefs.SetString("PvpServer", IPAddress.Loopback.ToString());
        PlayerPrefs.SetInt("PvpPort", server.PvpPort);
        return server;
    }
}
