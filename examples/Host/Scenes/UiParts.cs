using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Builds UI objects as the saved scenes and prefabs hold them. An unset serialized reference of a
// component type gets a child named after the field with that component (filled the same way).
public static class UiParts
{
    private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static readonly string[] PluginFields = { "label", "verticalScrollBar", "backgroundWidget", "foregroundWidget" };

    public static GameObject Child(Transform parent, string name, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    public static T Child<T>(Transform parent, string name, float x = 0f, float y = 0f) where T : Component
    {
        return Add<T>(Child(parent, name, x, y));
    }

    // A prefab: an object outside the scene that Instantiate copies. Bare leaves its references to
    // the caller, who then calls Fill.
    public static T Prefab<T>(string name, bool active = true) where T : Component
    {
        return Done(Bare<T>(name, active));
    }

    public static T Bare<T>(string name, bool active = true) where T : Component
    {
        GameObject go = EngineLoop.CreatePrefab(name);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    public static T Done<T>(T c) where T : Component
    {
        Fill(c);
        return c;
    }

    // A private serialized field of the saved scene.
    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        if ((c is UIButton || c is UIToggle || c is UIInput || c is UIPopupList || c is ListItem) && go.GetComponent<Collider>() == null)
            go.AddComponent<BoxCollider>();
        Fill(c);
        return c;
    }

    public static void Fill(Component c)
    {
        var types = new List<Type>();
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            types.Insert(0, t);
        foreach (FieldInfo f in types.SelectMany(t => t.GetFields(Fields)))
        {
            bool game = f.DeclaringType.Assembly == typeof(DefaultWnd).Assembly;
            if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.GetValue(c) as Component != null
                || f.FieldType == typeof(Transform) || f.FieldType == typeof(UIFont) || f.FieldType == typeof(UIAtlas)
                || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !(game || PluginFields.Contains(f.Name)))
                continue;
            GameObject go = Child(c.transform, f.Name);
            f.SetValue(c, typeof(UiParts).GetMethod("Add").MakeGenericMethod(f.FieldType).Invoke(null, new object[] { go }));
        }
    }

    public static UILabel Label(Transform parent, string name, string text = "", float x = 0f, float y = 0f)
    {
        var label = Child<UILabel>(parent, name, x, y);
        label.text = text;
        return label;
    }

    // An NGUI button: collider, sprite and caption.
    public static UIButtonAdv Button(Transform parent, string name, float x = 0f, float y = 0f)
    {
        GameObject go = Child(parent, name, x, y);
        Child<UISprite>(go.transform, "Sprite").height = 60;
        return Add<UIButtonAdv>(go);
    }

    // A check box or radio button (group != 0) with its caption.
    public static UIToggle Toggle(Transform parent, string name, int group, bool value, float x = 0f, float y = 0f)
    {
        var toggle = Child<UIToggle>(parent, name, x, y);
        Label(toggle.transform, "Label");
        toggle.group = group;
        toggle.value = value;
        return toggle;
    }

    // A clipped scroll view with the table of rows inside it, and its scroll bar "Scrollbar" beside it.
    public static T ScrollView<T>(Transform parent, string name, out UITablePositioned table) where T : UIScrollView
    {
        GameObject go = Child(parent, name);
        Add<UIPanel>(go).baseClipRegion = new Vector4(0f, 0f, 800f, 400f);
        var view = go.AddComponent<T>();
        view.verticalScrollBar = Child<UIScrollBar>(parent, "Scrollbar", 420f, 0f);
        view.verticalScrollBar.value = 0f;
        table = Child<UITablePositioned>(go.transform, "Table");
        return view;
    }

    // The spinner shown below a list while its next page loads.
    public static BottomItemLoader BottomLoader(Transform parent)
    {
        var bottom = Child<BottomItemLoader>(parent, "BottomItemLoader");
        Spinner(Child<Loader>(bottom.transform, "Loader"));
        return bottom;
    }

    public static Loader Spinner(Loader loader)
    {
        Child<UISprite>(loader.transform, "Sprite");
        return loader;
    }

    // A window: its panel, title label "_WindowLabel", background and the two buttons.
    public static T Window<T>(string name) where T : DefaultWnd
    {
        GameObject go = EngineLoop.CreatePrefab(name);
        Add<UIPanel>(go);
        var wnd = go.AddComponent<T>();
        wnd.Label = Label(go.transform, "_WindowLabel", "", 0f, 200f);
        wnd.Background = Child<UISprite>(go.transform, "Background");
        wnd.Background.width = 600;
        wnd.Background.height = 400;
        wnd.OkButton = Button(go.transform, "OkButton", -150f, -150f);
        wnd.CancelButton = Button(go.transform, "CancelButton", 150f, -150f);
        return wnd;
    }

    public static RoomListItem RoomRow()
    {
        var row = Bare<RoomListItem>("RoomListItem");
        row.PasswordIcon = Child<UISprite>(row.transform, "PasswordIcon").gameObject;
        row.ReadOnlyIcon = Child<UISprite>(row.transform, "ReadOnlyIcon").gameObject;
        return Done(row);
    }
}
