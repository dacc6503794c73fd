using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The legacy GUI's window layouts in their plainest form: the named elements each window looks
/// up, stacked top to bottom. An element is given as "Name", "Name:Text", "Name:Texture" or
/// "Name:Texture:BehaviourName"; "Parent/Name" places it under another element.
/// </summary>
internal static class GuiLayouts
{
    internal static GuiSetup Popup()
    {
        return Layout("Popup", "PopupText_Label:Text", "Popup_Button", "Popup_Button/Button_Label:Text", "Close_Button_ClickArea");
    }

    internal static GuiSetup Layout(string name, params string[] elements)
    {
        var setup = ScriptableObject.CreateInstance<GuiSetup>();
        setup.name = name;
        setup.Root = element(name);
        var byName = new Dictionary<string, GuiSetup._Element>();
        foreach (string spec in elements)
        {
            string[] parts = spec.Split(':');
            string[] path = parts[0].Split('/');
            GuiSetup._Element parent = path.Length > 1 ? byName[path[0]] : setup.Root;
            GuiSetup._Element e = element(path[path.Length - 1]);
            if (parts.Length > 1)
            {
                e.contentType = parts[1] == "Text" ? GuiSetup.ContentType.Text : GuiSetup.ContentType.Texture;
            }
            if (parts.Length > 2)
            {
                e.behaviourName = parts[2];
            }
            parent.children.Add(e);
            byName[e.name] = e;
        }
        byName[name] = setup.Root;
        foreach (GuiSetup._Element e in byName.Values)
        {
            // siblings share their parent's height in rows
            int count = e.children.Count;
            for (int i = 0; i < count; i++)
            {
                e.children[i].pos = new Vector2(0f, (float)i / count);
                e.children[i].size = new Vector2(1f, 1f / count);
            }
        }
        return setup;
    }

    private static GuiSetup._Element element(string name)
    {
        return new GuiSetup._Element
        {
            name = name,
            textContent = new GuiSetup._TextGuiContent(),
            textureContent = new GuiSetup._TextureGuiContent { material = new Material(), texture = new Texture2D(1, 1) },
            scalableTextureContent = new GuiSetup._ScalableTextureGuiContent(),
            children = new List<GuiSetup._Element>()
        };
    }
}
