/*
 * Builds a standalone hangar ship view. Start creates the fitting UI only to copy its ship scale
 * and placeholder position, then destroys it. It then adds a ship camera under the placeholder,
 * connects its UIShipView to the interaction collider and shows the view with no ship.
 */
using UnityEngine;

public class HangarTest : MonoBehaviour
{
    public static HangarTest Instance;

    public GameObject ShipPrefab;

    public GameObject ShipModelPlaceholder;

    public UIShipInteraction ShipInteractionCollision;

    public static float ShipModelScale = 1;

    // Use this for initialization
    void Start()
    {
        Instance = this;

        GameObject fittingModeControllerPrefab = Resources.Load("Prefabs/UI/Fitting/FittingUI", typeof(GameObject)) as GameObject;
        FittingModeControler controller = UITools.AddUIObject<FittingModeControler>(WindowManager.MainUICamera.gameObject, fittingModeControllerPrefab);
        ShipModelScale = controller.ShipModelScale;
        UITools.Reposition(ShipModelPlaceholder.transform, controller.ShipModelPlaceholder.transform.localPosition.x, controller.ShipModelPlaceholder.transform.localPosition.y, controller.ShipModelPlaceholder.transform.localPosition.z, true);
        // The controller exists only long enough to read these values; ShipModelScale keeps its
        // scale in a static field.
        Destroy(controller.gameObject);


        GameObject ShipCamera = UITools.AddUIObject(ShipModelPlaceholder, "Prefabs/UI/Common/ShipModelCamera");
        UIShipView ShipView = ShipCamera.GetComponentInChildren<UIShipView>();
        ShipInteractionCollision.ShipView = ShipView;

        ShipView.Enabled = true;
        ShipView.SetVisible(true);
        ShipInteractionCollision.Disabled = false;

        ShipView.SetShip(null, false);
    }
}
