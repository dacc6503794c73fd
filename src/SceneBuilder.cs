using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds in code what the scene files held: objects, uGUI elements and prefabs. Objects are made
/// inactive, so their fields can be set before Awake; Activate wakes them in the order given.
/// </summary>
internal static class SceneBuilder
{
    /// <summary>
    /// An object under parent (a root object when parent is null), active unless asked otherwise.
    /// </summary>
    internal static GameObject Create(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        if (parent != null)
        {
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    /// <summary>
    /// A plain object of the world (no RectTransform), under parent.
    /// </summary>
    internal static GameObject Node(string name, Transform parent)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent, false);
        return node;
    }

    internal static T Create<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Create(name, parent, active).AddComponent<T>();
    }

    internal static void Activate(params Component[] components)
    {
        foreach (Component component in components)
        {
            component.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The main camera of a scene, tagged MainCamera, with the render callbacks the GL interface
    /// draws from.
    /// </summary>
    internal static CameraEvents MainCamera(Type screenControl)
    {
        var camera = Create("Main Camera", null, false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent(screenControl);
        return camera.AddComponent<CameraEvents>();
    }

    /// <summary>
    /// Sets the fields every GuiManager needs: its camera, materials and sound source.
    /// </summary>
    internal static T GuiManager<T>(CameraEvents camera) where T : GuiManager
    {
        var gui = Create<T>(typeof(T).Name, null, false);
        gui.guiCamera = camera;
        gui.transparentMaterial = new Material();
        gui.opaqueMaterial = new Material();
        gui.cursorMaterial = new Material();
        gui.guiAudioSource = gui.gameObject.AddComponent<AudioSource>();
        return gui;
    }

    /// <summary>
    /// An inactive holder: prefabs under it are active themselves, so their copies are, while the
    /// originals take no part in the scene.
    /// </summary>
    internal static Transform PrefabHolder()
    {
        return Create("Prefabs", null, false).transform;
    }

    internal static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Create<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    internal static Image Image(string name, Transform parent)
    {
        return Create<Image>(name, parent);
    }

    /// <summary>
    /// A button that calls onClick, found by the start program's click command under its name.
    /// </summary>
    internal static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var button = Create<Button>(name, parent);
        button.image = button.gameObject.AddComponent<Image>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// A blank sprite: the art is not part of the code.
    /// </summary>
    internal static Sprite Sprite(string name)
    {
        return new Sprite { name = name, texture = new Texture2D(1, 1) };
    }
}
