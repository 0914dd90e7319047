/*
 * Holds crystals, credits and item IDs to restore to a player; only these three fields are
 * serialized, while the player identity fields stay out of JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class CheaterInfo
{
    public CheaterInfo ()
    {
        
    }
    [JsonProperty]
    public int CrystalsToRestore;
    [JsonProperty]
    public int CreditsToRestore;
    [JsonProperty]
    public List<int> ItemsToRestore = new List<int> ();
    public int PlayerInfoID;
    public string PlayerName;
    public string PlayerSaveGuid;
    public int PlayerSaveIncrement;

    public string PlayerUserId;
}
