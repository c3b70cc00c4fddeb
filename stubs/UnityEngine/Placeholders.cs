// Stand-in for the assets Unity's loader would give: art, prefabs and scenes are not shipped, so a
// loaded asset is a blank placeholder of the asked type with its fields as Unity's loader leaves
// them: strings "", [Serializable] class fields filled with new instances, arrays and lists empty,
// and fields that hold engine objects filled with blank placeholders in turn, one per type within
// one loaded asset, so cycles end. Placeholders of components are components on blank GameObjects
// (children of the prefab's root when the asset is a prefab).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class Placeholders
    {
        readonly Dictionary<Type, Object> made = new Dictionary<Type, Object>();
        readonly Transform root;

        Placeholders(Transform root) { this.root = root; }

        /// <summary>A blank asset outside every scene (a prefab's root object, or a data asset).</summary>
        internal static Object CreateAsset(Type type, string name)
        {
            if (type == typeof(GameObject))
                return new GameObject(name, SceneRegistry.AssetHandle, false);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, SceneRegistry.AssetHandle, OnRect(type));
                Placeholders placeholders = new Placeholders(go.m_Transform);
                Component component = placeholders.AddTo(go, type);
                if ((object)component != null) placeholders.Fill(component, 0);
                return component;
            }
            Placeholders data = new Placeholders(null);
            Object asset = data.MakeObject(type);
            if ((object)asset != null) asset.name = name;
            return asset;
        }

        /// <summary>A registered scene root: a blank placeholder moved into the scene and woken.</summary>
        internal static void CreateSceneRoot(Type type, int sceneHandle)
        {
            Component component = CreateAsset(type, type.Name) as Component;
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

        Object MakeObject(Type type)
        {
            if (type.IsAbstract) return null;
            Object obj = (Object)Serialization.New(type);
            made[type] = obj;
            Fill(obj, 0);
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

        /// <summary>Fills the script fields (the engine's own types keep what they construct).</summary>
        void Fill(object target, int depth)
        {
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
            {
                if (Serialization.IsEngineType(f.DeclaringType)) continue;
                f.SetValue(target, Blank(f.GetValue(target), f.FieldType, depth));
            }
        }

        object Blank(object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object obj = value as Object;
                return (object)obj != null && !obj.m_Destroyed ? obj : Placeholder(type);
            }
            if (type == typeof(string)) return "";
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (Serialization.IsList(type)) return Activator.CreateInstance(type);
            if (depth >= Serialization.MaxDepth) return value;
            if (value == null) value = Serialization.New(type);
            if (!Serialization.IsEngineType(type)) Fill(value, depth + 1);
            return value;
        }
    }
}
