/*
 * Turns a free-space asteroid into a mineable one. Init looks up the asteroid's editor data by
 * template ID and takes its fragment models. It uses the asteroid's first child as the visual,
 * makes sure that child has a MeshCollider, adds a rotating navigator and moves the whole object
 * to layer 20. LoadFromEditorData fills the ID, display name, scale and loot reward from a JSON
 * token. Die hides the visual, and combat text goes through a flying number list kept for each
 * asteroid.
 */
using UnityEngine;
using Data;
using Newtonsoft.Json.Linq;

public class MiningAsteroid : NavigationBase, ICanBeLoadedFromEditorData, ICameraTrackObject
{
    public int TemplateID { get; private set; }

    public string Name { get; private set; }

    public float CameraWeight { get; private set; }

    public GameObject Visual { get; private set; }

    public string[] FragmentModels { get; private set; }

    public Rewards.MultipleRewards Reward { get; private set; }

    float scale;
    GameObject visual;
    FlyingNumberList _numbers = new FlyingNumberList();

    public void Init(FreeSpaceAsteroid ast)
    {
        CameraWeight = 1.0f;

        LoadFromEditorData(EditorParsedData.S.Asteroids[ast.TemplateID.ToString()]);
        FragmentModels = ast.Model;

        // This assumes the asteroid's first child is its visual and that a MeshRenderer sits
        // somewhere beneath it; without one, the next line but one throws.
        visual = ast.gameObject.transform.GetChild(0).gameObject;
        var renderer = visual.GetComponentInChildren<MeshRenderer>();

        if (renderer.gameObject.GetComponent<MeshCollider>() == null)
            renderer.gameObject.AddComponent<MeshCollider>();

        Visual = visual;

        var navigator = new Navigators.MiningAsteroidNavigator(this, ast.RotationSpeed, 1000);
        navigator.Init();
        Navigators.Add(navigator);

        Useful.SetLayerRecursively(gameObject, 20);
    }

    public void LoadFromEditorData(JToken t)
    {
        TemplateID = t["id"].Value<int>();
        // The short name is preferred, and title is used only when the token has no shortname.
        Name = t["shortname"] != null ? t["shortname"].Value<string>() : t["title"].Value<string>();
        // The scale is taken from index 1 of the settings.scale array.
        scale = t["settings"]["scale"].Value<JArray>()[1].Value<float>();

        Reward = new Rewards.MultipleRewards((JArray)t["loot"]);
    }

    public void ShowInScrollCombatText(string text, FlyingNumbers.FlyNumberType type)
    {
        FlyingNumbers.Instance.Spawn(this, type, text, _numbers);
    }

    internal void Die()
    {
        Visual.SetActiveRecursively(false);
    }
}
