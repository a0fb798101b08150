// Stand-in for NGUI's UICamera: the selected object and the events a click, a typed text or a pick sends.
// SimulateClick/SimulateType/SimulateSelect are the entry points the host's click/type/select commands call.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    static GameObject mSelected;

    // Changing the selection sends OnSelect(false) to the old object and OnSelect(true) to the new one.
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            var old = mSelected;
            mSelected = value;
            Notify(old, "OnSelect", false);
            Notify(value, "OnSelect", true);
        }
    }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // A tap on go as NGUI delivers it: press (which selects it), held a tenth of a second (6 frames)
    // as a finger's tap lasts, release, click. Refused when go is inactive or its collider is off, as
    // NGUI's ray would miss it.
    public static bool SimulateClick(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        var c = go.GetComponent<Collider>();
        if (c != null && !c.enabled) return false;
        Notify(go, "OnPress", true);
        selectedObject = go;
        EngineLoop.RunFrames(6);
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        return true;
    }

    // Taps the UIInput on or under go, types text into it and presses Enter (Submit).
    public static bool SimulateType(GameObject go, string text)
    {
        var input = Find<UIInput>(go);
        if (input == null || !SimulateClick(input.gameObject)) return false;
        input.value = text;
        input.Submit();
        return true;
    }

    // Picks value in the UIPopupList on or under go (opened with a tap first), or sets the UIToggle
    // there to value (true/false, on/off, 1/0) with a tap when it differs, or the UISlider to value.
    public static bool SimulateSelect(GameObject go, string value)
    {
        var popup = Find<UIPopupList>(go);
        if (popup != null)
        {
            var item = popup.items.Find(i => i == value) ?? popup.items.Find(i => string.Equals(i, value, System.StringComparison.OrdinalIgnoreCase));
            if (item == null && popup.items.Count > 0) return false;
            if (!SimulateClick(popup.gameObject)) return false;
            popup.value = item ?? value;
            return true;
        }
        var toggle = Find<UIToggle>(go);
        if (toggle == null)
        {
            // A slider or scroll bar is dragged to the value (0..1).
            var slider = Find<UISlider>(go);
            float f;
            if (slider == null || !float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) return false;
            slider.value = f;
            return true;
        }
        var v = value.Trim().ToLowerInvariant();
        bool state = v == "true" || v == "on" || v == "1";
        if (!state && v != "false" && v != "off" && v != "0") return false;
        if (toggle.value != state) SimulateClick(toggle.gameObject);
        return toggle.value == state;
    }

    static T Find<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();
        return comp != null ? comp : go.GetComponentInChildren<T>();
    }
}
