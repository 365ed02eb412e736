using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CritterCatchHost
{
    /// <summary>
    /// Small helpers for the scene builders: each makes one object under a parent (null: a scene root) with
    /// its name, tag and components, as the Unity editor would. UI objects carry a RectTransform.
    /// </summary>
    public static class SceneKit
    {
        public static GameObject Obj(string name, Transform parent = null, string tag = null, params Type[] components)
        {
            var go = new GameObject(name);
            if (tag != null) go.tag = tag;
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        public static GameObject Ui(string name, Transform parent, string tag = null, params Type[] components)
        {
            GameObject go = Obj(name, parent, tag, typeof(RectTransform));
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>A component on an object of its own, named after its type (a manager or singleton).</summary>
        public static T Own<T>(Transform parent = null) where T : Component
        {
            return Obj(typeof(T).Name, parent).AddComponent<T>();
        }

        /// <summary>An object tagged Panel: PanelManager collects and hides these when the scene starts.</summary>
        public static GameObject Panel(string name, Transform parent)
        {
            return Ui(name, parent, "Panel");
        }

        public static TextMeshProUGUI Label(string name, Transform parent, string text = "", string tag = null)
        {
            TextMeshProUGUI label = Ui(name, parent, tag).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text label = Ui(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Image Image(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<Image>();
        }

        /// <summary>A button (with its Image); onClick is the listener the inspector would wire.</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick = null, string tag = null)
        {
            GameObject go = Ui(name, parent, tag, typeof(Image));
            Button button = go.AddComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        public static Slider Slider(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<Slider>();
        }

        public static Toggle Toggle(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<Toggle>();
        }

        public static Dropdown Dropdown(string name, Transform parent, params string[] options)
        {
            Dropdown dropdown = Ui(name, parent).AddComponent<Dropdown>();
            foreach (string o in options) dropdown.options.Add(new Dropdown.OptionData(o));
            return dropdown;
        }

        public static InputField Input(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<InputField>();
        }

        /// <summary>The listener of a button that opens (or closes) a panel.</summary>
        public static UnityAction Show(GameObject panel, bool active = true)
        {
            return () => panel.SetActive(active);
        }
    }
}
