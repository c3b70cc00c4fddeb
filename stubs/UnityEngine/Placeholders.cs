// Stand-in for the assets Unity's loader would give: art, prefabs and scenes are not shipped, so a
// loaded asset is a blank placeholder of the asked type with its fields as Unity's loader leaves
// them: strings "", [Serializable] class fields filled with new instances, arrays and lists empty,
// and fields that hold engine objects filled with blank placeholders in turn, one per type within
// one loaded asset, so cycles end. Placeholders of components are components on blank GameObjects
// (children of the prefab's root when the asset is a prefab). An asset whose data ships (Resources.cs)
// gets that data over its root object's blank fields, then blanks for what the data left empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class Placeholders
    {
        readonly Dictionary<Type, Object> made = new Dictionary<Type, Object>();
        readonly Transform root;

        Placeholders(Transform root) { this.root = root; }

        /// <summary>
        /// A blank asset outside every scene (a prefab's root object, or a data asset); data, if the
        /// asset's data ships, is the JSON of its root object's fields.
        /// </summary>
        internal static Object CreateAsset(Type type, string name, string data)
        {
            if (type == typeof(GameObject))
                return new GameObject(name, SceneRegistry.AssetHandle, false);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, SceneRegistry.AssetHandle, OnRect(type));
                Placeholders placeholders = new Placeholders(go.m_Transform);
                Component component = placeholders.AddTo(go, type);
                if ((object)component != null) placeholders.FillAsset(component, data);
                return component;
            }
            Placeholders placeholder = new Placeholders(null);
            Object asset = placeholder.MakeObject(type, data);
            if ((object)asset != null) asset.name = name;
            return asset;
        }

        /// <summary>A registered scene root: a blank placeholder moved into the scene and woken.</summary>
        internal static void CreateSceneRoot(Type type, int sceneHandle)
        {
            Component component = CreateAsset(type, type.Name, null) as Component;
            if ((object)component == null) return;
            GameObject go = component.m_GameObject;
            go.m_SceneHandle = sceneHandle;
            Engine.ActivationChanged(go, false);
        }

        Component AddTo(GameObject go, Type type)
        {
            Component component = type == typeof(Transform) || type == typeof(RectTransform)
                ? go.m_Transform
                : Engine.AddComponent(go, type, false);
            if ((object)component != null) made[type] = component;
            return component;
        }

        Object Placeholder(Type type)
        {
            Object found;
            if (made.TryGetValue(type, out found)) return found;
            if (type.IsAbstract && typeof(Component).IsAssignableFrom(type) && Serialization.IsEngineType(type))
            {
                // A field of an abstract engine type (TMP_Text, Graphic...) holds one of its concrete kinds.
                Type concrete = ConcreteKind(type);
                if (concrete == null) return null;
                found = Placeholder(concrete);
                made[type] = found;
                return found;
            }
            if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
                || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject))
                return null;
            if (type == typeof(GameObject))
            {
                GameObject go = NewGameObject("GameObject", false);
                made[type] = go;
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = NewGameObject(type.Name, OnRect(type));
                Component component = AddTo(go, type);
                if ((object)component != null) Fill(component, 0);
                return component;
            }
            Object obj = MakeObject(type);
            if ((object)obj != null) obj.name = type.Name;
            return obj;
        }

        /// <summary>UI elements live on RectTransforms.</summary>
        static bool OnRect(Type type)
        {
            return type == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type);
        }

        static Type ConcreteKind(Type type)
        {
            Type result = null;
            foreach (Type t in type.Assembly.GetTypes())
                if (!t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t)
                    && (result == null || string.CompareOrdinal(t.FullName, result.FullName) < 0))
                    result = t;
            return result;
        }

        Object MakeObject(Type type, string data = null)
        {
            if (type.IsAbstract) return null;
            Object obj = (Object)Serialization.New(type);
            made[type] = obj;
            FillAsset(obj, data);
            if (obj is ScriptableObject)
            {
                Messages.Send(obj, "Awake", null, false);
                Messages.Send(obj, "OnEnable", null, false);
            }
            return obj;
        }

        GameObject NewGameObject(string name, bool rectTransform)
        {
            GameObject go = new GameObject(name, SceneRegistry.AssetHandle, rectTransform);
            if (root != null) go.m_Transform.AttachRaw(root);
            return go;
        }

        /// <summary>Blank fields, then the shipped data over them, then blanks for what it left empty.</summary>
        void FillAsset(Object asset, string data)
        {
            Fill(asset, 0, false);
            if (data == null) return;
            JsonUtility.FromJsonOverwrite(data, asset);
            Fill(asset, 0, true);
        }

        /// <summary>
        /// Fills the script fields (the engine's own types keep what they construct); keep: strings,
        /// arrays and lists already there stay (the elements are filled in turn).
        /// </summary>
        void Fill(object target, int depth, bool keep = false)
        {
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
            {
                if (Serialization.IsEngineType(f.DeclaringType)) continue;
                f.SetValue(target, Blank(f.GetValue(target), f.FieldType, depth, keep));
            }
        }

        object Blank(object value, Type type, int depth, bool keep)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object obj = value as Object;
                return (object)obj != null && !obj.m_Destroyed ? obj : Placeholder(type);
            }
            if (type == typeof(string)) return keep && value != null ? value : "";
            if (type.IsPrimitive || type.IsEnum) return value;
            if (keep && value != null && (type.IsArray || Serialization.IsList(type)))
            {
                IList items = (IList)value;
                for (int i = 0; i < items.Count; i++)
                    items[i] = Blank(items[i], Serialization.ElementType(type), depth + 1, true);
                return value;
            }
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (Serialization.IsList(type)) return Activator.CreateInstance(type);
            if (depth >= Serialization.MaxDepth) return value;
            if (value == null) value = Serialization.New(type);
            if (!Serialization.IsEngineType(type)) Fill(value, depth + 1, keep);
            return value;
        }
    }
}
