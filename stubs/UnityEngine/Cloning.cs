// Stand-in for Unity's Object.Instantiate: a GameObject or component is cloned with its whole
// hierarchy and every serialized field ([Serializable] values, arrays and lists copied deep);
// references to objects inside the cloned hierarchy point at the clones, others stay. Other
// objects (ScriptableObjects, materials ...) are cloned alone. The clone then gets Awake and
// OnEnable like any object that becomes active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class Cloning
    {
        static readonly object Skip = new object();

        readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        readonly List<Component> sources = new List<Component>();

        internal static Object Instantiate(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Cloning cloning = new Cloning();
            GameObject root = original as GameObject;
            if ((object)root == null && original is Component) root = ((Component)original).m_GameObject;
            if ((object)root == null) return cloning.CloneAlone(original);

            GameObject clone = cloning.CreateObjects(root, null);
            cloning.CopyComponents();
            clone.name = root.name + "(Clone)";
            Transform t = clone.m_Transform;
            if (parent != null)
            {
                t.AttachRaw(parent);
            }
            else
            {
                clone.m_SceneHandle = SceneRegistry.ActiveHandle;
                if (root.m_Transform.m_Parent != null)
                {
                    t.localPosition = root.m_Transform.position;
                    t.localRotation = root.m_Transform.rotation;
                }
            }
            if (place)
            {
                t.position = position;
                t.rotation = rotation;
            }
            Engine.ActivationChanged(clone, false);
            return cloning.map[original];
        }

        Object CloneAlone(Object original)
        {
            Object clone = (Object)Serialization.New(original.GetType());
            map[original] = clone;
            CopyFields(original, clone, 0);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject)
            {
                Messages.Send(clone, "Awake", null, false);
                Messages.Send(clone, "OnEnable", null, false);
            }
            return clone;
        }

        /// <summary>New objects and components outside every scene, so none gets a message yet.</summary>
        GameObject CreateObjects(GameObject source, Transform parentClone)
        {
            GameObject go = new GameObject(source.name, SceneRegistry.AssetHandle, source.m_Transform is RectTransform);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source.m_Transform] = go.m_Transform;
            sources.Add(source.m_Transform);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = Engine.CreateComponent(go, c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null) Engine.Register(mb);
                map[c] = copy;
                sources.Add(c);
            }
            if (parentClone != null) go.m_Transform.AttachRaw(parentClone);
            foreach (Transform child in source.m_Transform.m_Children)
                CreateObjects(child.m_GameObject, go.m_Transform);
            return go;
        }

        void CopyComponents()
        {
            foreach (Component source in sources)
            {
                Component copy = (Component)map[source];
                Transform t = source as Transform;
                if (t != null)
                {
                    Transform ct = (Transform)copy;
                    ct.m_LocalPosition = t.m_LocalPosition;
                    ct.m_LocalRotation = t.m_LocalRotation;
                    ct.m_LocalScale = t.m_LocalScale;
                    if (t is RectTransform) ((RectTransform)ct).CopyRectFrom((RectTransform)t);
                    continue;
                }
                Behaviour b = source as Behaviour;
                if (b != null) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                CopyFields(source, copy, 0);
            }
        }

        void CopyFields(object source, object target, int depth)
        {
            ISerializationCallbackReceiver receiver = source as ISerializationCallbackReceiver;
            if (receiver != null && !(source is ValueType)) receiver.OnBeforeSerialize();
            foreach (FieldInfo f in Serialization.Fields(target.GetType()))
            {
                bool userRules = !Serialization.IsEngineType(f.DeclaringType);
                object value = Copy(f.GetValue(source), f.FieldType, userRules, depth);
                if (value != Skip) f.SetValue(target, value);
            }
            receiver = target as ISerializationCallbackReceiver;
            if (receiver != null && !(target is ValueType)) receiver.OnAfterDeserialize();
        }

        /// <summary>An engine type's dictionary or set: a new one with the same entries.</summary>
        static object CopyCollection(object value, Type type)
        {
            if (!(value is IEnumerable)) return Skip;
            try
            {
                return Activator.CreateInstance(type, value);
            }
            catch (MissingMethodException)
            {
                return Skip;
            }
        }

        object Copy(object value, Type type, bool userRules, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object obj = value as Object;
                if ((object)obj == null) return null;
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            if (value == null)
            {
                if (!userRules) return null;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (Serialization.IsList(type)) return Activator.CreateInstance(type);
                if (depth >= Serialization.MaxDepth || !Serialization.IsSerializableType(type)) return null;
                object created = Serialization.New(type);
                CopyFields(created, created, depth + 1);
                return created;
            }
            Type actual = value.GetType();
            if (actual.IsPrimitive || actual.IsEnum || actual == typeof(string)) return value;
            if (value is Delegate) return Skip;
            if ((actual.IsArray || Serialization.IsList(actual)) && typeof(Delegate).IsAssignableFrom(Serialization.ElementType(actual)))
                return Skip;
            if (actual.IsArray)
            {
                Array source = (Array)value;
                Type element = actual.GetElementType();
                Array copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object item = Copy(source.GetValue(i), element, userRules, depth + 1);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            if (Serialization.IsList(actual))
            {
                IList source = (IList)value;
                Type element = actual.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(actual);
                foreach (object item in source)
                {
                    object copied = Copy(item, element, userRules, depth + 1);
                    copy.Add(copied == Skip ? null : copied);
                }
                return copy;
            }
            if (actual.IsValueType)
            {
                object copy = Activator.CreateInstance(actual);
                CopyFields(value, copy, depth + 1);
                return copy;
            }
            if (depth >= Serialization.MaxDepth) return userRules ? null : Skip;
            Type made = userRules ? type : actual;
            if (!userRules && Serialization.IsSystemType(actual)) return CopyCollection(value, actual);
            if (!userRules && !Serialization.IsEngineType(actual)) return Skip;
            object instance = Serialization.New(made);
            CopyFields(value, instance, depth + 1);
            return instance;
        }
    }
}
