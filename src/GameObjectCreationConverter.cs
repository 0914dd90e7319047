/*
 * Lets Json.NET fill a Unity component: it creates a named GameObject under the given parent, adds
 * a T and returns that component.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;


class GameObjectCreationConverter<T> : CustomCreationConverter<T>
        where T : Component
{
    private string name;
    private Transform parent;


    public GameObjectCreationConverter(Transform parent, string name)
    {
        this.name = name;
        this.parent = parent;
    }


    public override T Create(System.Type objectType)
    {
        var gameObject = new GameObject {name = name};
        gameObject.transform.parent = parent;
        return gameObject.AddComponent<T>();
    }
}
