/*
 * Declares contracts for drag-and-drop controllers, draggable item cells and filled sprites. The
 * gameObject and transform members use Unity component names, so a MonoBehaviour satisfies them
 * through its built-in properties.
 */
using UnityEngine;

public interface IDragAndDropController
{
    void OnDragCallback(GameObject draggedObject, Vector2 delta);
    void OnDropCallback(GameObject draggedObject);
    GameObject gameObject { get; }
}

public interface IDraggableCell
{
    bool Visible { get; set; }
    bool Clickable { get; set; }
    bool Checked { get; set; }
    Item EquipmentItem { get; set; }
    string IconSpriteName { get; set; }
    Transform transform { get; }
    UISprite ItemIcon { get; }
    void CancelPressedState();
    void MakeIconPixelPerfect();
}

public interface IFilledSprite
{
    float fillAmount { get; set; }
    bool invert { get; set; }
    UIFilledSprite.FillDirection fillDirection { get; set; }
    float localScaleX { get; }
}
