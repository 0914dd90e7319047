/*
 * A sale action that reads a float multiplier from its settings. When the action starts and when
 * it is removed, it asks the currency controller to refresh its info, if a controller instance
 * exists.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Object = UnityEngine.Object;

public class BankSaleAction : SaleAction
{
    public float Multiplier { get; private set; }


    public BankSaleAction() {}

    public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
        // The base call runs first, so the timeline and the shared defaults are set before this
        // subclass reads its own setting.
        base.AdditionalDeserialize(serializer, obj);

        var settings = obj["settings"];
        // The multiplier is taken from the settings key input.number.1 after the base
        // deserialization has finished.
        Multiplier = settings["input.number.1"].Value<float>();
    }

    public override void OnStart(bool isNew) {
        if (CurrencyController.Instance != null) {
            CurrencyController.Instance.UpdateInfo();
        }
    }

    public override void OnRemove() {
        if (CurrencyController.Instance != null) {
            CurrencyController.Instance.UpdateInfo();
        }
    }
}
