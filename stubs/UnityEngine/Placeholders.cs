// Stand-in for the assets Unity's loader would give: art, prefabs and scenes are not shipped, so a
// loaded asset is a blank placeholder of the asked type with its fields as Unity's loader leaves
// them: strings "", [Serializable] class fields filled with new instances, arrays and lists empty,
// and each field that holds an engine object filled with a blank object of its own inside the
// object that holds it (a component on a child GameObject named after the field), as a built
// prefab or scene holds its parts; the parts' fields in turn. Cycles end where a field's type is
// one of the parts that hold it: the field holds the nearest of them. An asset whose data ships
// (Resources.cs) gets that data in place of the blanks it names: for a field or element that holds
// an engine object, a JSON object is a part of its own with those field values, a string is the
// asset at that Resources path, and null holds nothing. A part's data can also give its GameObject's
// values as Unity's scene files name them (m_Name, m_IsActive, m_TagString, m_Layer, m_Component: the
// type names of more components on it, or objects naming the type as m_Script with that component's
// values; a field of a part on that GameObject whose data names nothing holds the listed component of
// its type, as a prefab's scripts point at their sibling components; m_Transform: its transform's properties, m_Father: a GameObject of its own, with those
// values, between the holder and the part, or the path of a GameObject the same data holds to put the
// part in, and m_Children: GameObjects of their own inside it, with those values), and an engine
// component's public properties; a Button's m_OnClick gives its persistent calls, each m_Target the
// path of a GameObject the same data holds (whose component with the method gets the call). A path
// names GameObjects from the asset's root down, split by '/'; "" is the root.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine.StandIn
{
    internal sealed class Placeholders
    {
        static readonly Dictionary<Type, Type> concreteKinds = new Dictionary<Type, Type>();

        /// <summary>The parts being filled, outermost first.</summary>
        readonly List<Object> holders = new List<Object>();

        /// <summary>The root's GameObject, where a path starts.</summary>
        Transform root;

        /// <summary>The components the data lists in an m_Component; a field of its part's own GameObject holds them.</summary>
        readonly HashSet<Component> listed = new HashSet<Component>();

        /// <summary>Persistent calls and the paths of their targets, found once the asset is built.</summary>
        readonly List<KeyValuePair<Events.PersistentCall, string>> targets = new List<KeyValuePair<Events.PersistentCall, string>>();

        /// <summary>
        /// A blank asset outside every scene (a prefab's root object, or a data asset); data, if the
        /// asset's data ships, is the JSON of its root object's fields.
        /// </summary>
        internal static Object CreateAsset(Type type, string name, string data)
        {
            if (type == typeof(GameObject))
                return new GameObject(name, SceneRegistry.AssetHandle, false);
            if (data == null) return new Placeholders().Part(type, null, name, null);
            using (JsonDocument doc = JsonUtility.Parse(data))
            {
                Placeholders placeholders = new Placeholders();
                Object asset = placeholders.Part(type, null, name, doc.RootElement);
                foreach (KeyValuePair<Events.PersistentCall, string> target in placeholders.targets)
                    target.Key.m_Target = placeholders.Target(target.Key, target.Value);
                return asset;
            }
        }

        /// <summary>
        /// A registered scene root: a blank placeholder, with the scene's data over it if it ships
        /// (Player.ScenesPath/scene.json), moved into the scene and woken.
        /// </summary>
        internal static void CreateSceneRoot(Type type, string scene, int sceneHandle)
        {
            string file = string.IsNullOrEmpty(Player.ScenesPath) ? null : System.IO.Path.Combine(Player.ScenesPath, scene + ".json");
            string data = file != null && System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : null;
            Component component = CreateAsset(type, type.Name, data) as Component;
            if ((object)component == null) return;
            GameObject go = component.m_GameObject;
            go.m_SceneHandle = sceneHandle;
            Engine.ActivationChanged(go, false);
        }

        /// <summary>An object of its own for a field, inside holder (null: outside every scene).</summary>
        Object Part(Type type, Transform holder, string name, JsonElement? data)
        {
            if (type.IsAbstract && typeof(Component).IsAssignableFrom(type) && Serialization.IsEngineType(type))
            {
                // A field of an abstract engine type (TMP_Text, Graphic...) holds one of its concrete kinds.
                type = ConcreteKind(type);
                if (type == null) return null;
            }
            if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
                || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject))
                return null;
            if (data == null)
            {
                for (int i = holders.Count - 1; i >= 0; i--)
                    if (type.IsInstanceOfType(holders[i])) return holders[i];
                if (holder != null)
                    foreach (Component component in holder.m_GameObject.m_Components)
                        if (listed.Contains(component) && type.IsInstanceOfType(component)) return component;
            }
            if (type == typeof(GameObject)) return GameObjectValues(NewGameObject(name, Father(holder, name, data), false), data);
            Object part;
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = NewGameObject(name, Father(holder, name, data), OnRect(type));
                if (holders.Count == 0) root = go.m_Transform;
                GameObjectValues(go, data);
                part = type == typeof(Transform) || type == typeof(RectTransform) ? go.m_Transform : Engine.AddComponent(go, type, false);
                if ((object)part == null) return null;
                holder = go.m_Transform;
            }
            else
            {
                part = (Object)Serialization.New(type);
                part.name = name;
            }
            holders.Add(part);
            Fill(part, data, holder, 0);
            holders.RemoveAt(holders.Count - 1);
            if (part is ScriptableObject)
            {
                Messages.Send(part, "Awake", null, false);
                Messages.Send(part, "OnEnable", null, false);
            }
            return part;
        }

        GameObject GameObjectValues(GameObject go, JsonElement? data)
        {
            JsonElement value;
            if (data == null || data.Value.ValueKind != JsonValueKind.Object) return go;
            if (data.Value.TryGetProperty("m_Name", out value)) go.name = value.GetString();
            if (data.Value.TryGetProperty("m_IsActive", out value)) go.SetActive(value.GetBoolean());
            if (data.Value.TryGetProperty("m_TagString", out value)) go.tag = value.GetString();
            if (data.Value.TryGetProperty("m_Layer", out value)) go.layer = value.GetInt32();
            if (data.Value.TryGetProperty("m_Component", out value))
                foreach (JsonElement component in value.EnumerateArray())
                {
                    bool named = component.ValueKind == JsonValueKind.String;
                    Component added = Engine.AddComponent(go, TypeNamed(named ? component.GetString() : component.GetProperty("m_Script").GetString()), false);
                    if ((object)added != null) listed.Add(added);
                    if (named || (object)added == null) continue;
                    holders.Add(added);
                    Fill(added, component, go.m_Transform, 0);
                    holders.RemoveAt(holders.Count - 1);
                }
            if (data.Value.TryGetProperty("m_Transform", out value)) Fill(go.m_Transform, value, go.m_Transform, 0);
            if (data.Value.TryGetProperty("m_Children", out value))
                foreach (JsonElement child in value.EnumerateArray())
                    GameObjectValues(NewGameObject("GameObject", go.m_Transform, false), child);
            return go;
        }

        /// <summary>
        /// The part's parent: holder, or the GameObject its data names as m_Father: one of its own
        /// inside holder, or the one at that path.
        /// </summary>
        Transform Father(Transform holder, string name, JsonElement? data)
        {
            JsonElement father;
            if (data == null || data.Value.ValueKind != JsonValueKind.Object || !data.Value.TryGetProperty("m_Father", out father))
                return holder;
            if (father.ValueKind == JsonValueKind.String) return Named(father.GetString());
            return GameObjectValues(NewGameObject(name, holder, false), father).m_Transform;
        }

        /// <summary>The GameObject at path (names from the root down; "" the root) that the data has built.</summary>
        Transform Named(string path)
        {
            Transform t = root;
            foreach (string name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                t = t == null ? null : t.m_Children.Find(child => child.name == name);
            if (t == null) throw new ArgumentException("The data names no GameObject at '" + path + "'");
            return t;
        }

        /// <summary>The component of the GameObject at path that has the method the call names.</summary>
        Component Target(Events.PersistentCall call, string path)
        {
            foreach (Component component in Named(path).m_GameObject.m_Components)
                if (call.Method(component) != null) return component;
            throw new ArgumentException("The data's GameObject at '" + path + "' has no method " + call.m_MethodName);
        }

        /// <summary>A button's onClick (m_PersistentCalls.m_Calls); the calls' targets are found once the asset is built.</summary>
        void PersistentCalls(UI.Button button, JsonElement data)
        {
            JsonUtility.Read(data, button.onClick.GetType(), button.onClick);
            JsonElement calls = data.GetProperty("m_PersistentCalls").GetProperty("m_Calls");
            for (int i = 0; i < calls.GetArrayLength(); i++)
                targets.Add(new KeyValuePair<Events.PersistentCall, string>(button.onClick.m_PersistentCalls.m_Calls[i], calls[i].GetProperty("m_Target").GetString()));
        }

        static Type TypeNamed(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type type in assembly.GetTypes())
                    if (type.FullName == name) return type;
            return null;
        }

        /// <summary>UI elements live on RectTransforms.</summary>
        static bool OnRect(Type type)
        {
            return type == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type);
        }

        static Type ConcreteKind(Type type)
        {
            Type result;
            if (concreteKinds.TryGetValue(type, out result)) return result;
            foreach (Type t in type.Assembly.GetTypes())
                if (!t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t)
                    && (result == null || string.CompareOrdinal(t.FullName, result.FullName) < 0))
                    result = t;
            return concreteKinds[type] = result;
        }

        static GameObject NewGameObject(string name, Transform holder, bool rectTransform)
        {
            GameObject go = new GameObject(name, SceneRegistry.AssetHandle, rectTransform);
            if (holder != null) go.m_Transform.AttachRaw(holder);
            return go;
        }

        /// <summary>
        /// Fills the script fields from data where it names them, else blank (the engine's own types
        /// keep what they construct).
        /// </summary>
        void Fill(object target, JsonElement? data, Transform holder, int depth)
        {
            if (data.HasValue && data.Value.ValueKind == JsonValueKind.Object && Serialization.IsEngineType(target.GetType()))
            {
                foreach (JsonProperty named in data.Value.EnumerateObject())
                {
                    PropertyInfo p = target.GetType().GetProperty(named.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                        p.SetValue(target, Value(p.PropertyType, p.GetValue(target), named.Value, holder, named.Name, depth));
                    else if (named.Name == "m_OnClick" && target is UI.Button)
                        PersistentCalls((UI.Button)target, named.Value);
                }
            }
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
            {
                if (Serialization.IsEngineType(f.DeclaringType)) continue;
                JsonElement value = default(JsonElement);
                bool named = data.HasValue && data.Value.ValueKind == JsonValueKind.Object && data.Value.TryGetProperty(f.Name, out value);
                f.SetValue(target, Value(f.FieldType, f.GetValue(target), named ? value : (JsonElement?)null, holder, f.Name, depth));
            }
        }

        object Value(Type type, object existing, JsonElement? data, Transform holder, string name, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (data == null)
                {
                    Object obj = existing as Object;
                    return (object)obj != null && !obj.m_Destroyed ? obj : Part(type, holder, name, null);
                }
                if (data.Value.ValueKind == JsonValueKind.String) return Resources.Load(data.Value.GetString(), type, true);
                return data.Value.ValueKind == JsonValueKind.Object ? Part(type, holder, name, data) : null;
            }
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum)
            {
                if (data != null) return JsonUtility.Read(data.Value, type, existing);
                return type == typeof(string) ? "" : existing;
            }
            if (type.IsArray || Serialization.IsList(type))
            {
                Type element = Serialization.ElementType(type);
                int count = data != null && data.Value.ValueKind == JsonValueKind.Array ? data.Value.GetArrayLength() : 0;
                IList list = type.IsArray ? (IList)Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object item = Value(element, element.IsValueType ? Activator.CreateInstance(element) : null,
                        data.Value[i], holder, name, depth + 1);
                    if (type.IsArray) list[i] = item;
                    else list.Add(item);
                }
                return list;
            }
            if (depth >= Serialization.MaxDepth) return existing;
            object value = existing ?? Serialization.New(type);
            if (!Serialization.IsEngineType(type)) Fill(value, data, holder, depth + 1);
            else if (data != null) value = JsonUtility.Read(data.Value, type, value);
            return value;
        }
    }
}
