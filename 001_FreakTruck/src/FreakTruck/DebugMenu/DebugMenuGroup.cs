using Alnolix.Unity.Core;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace FreakTruck.DebugMenu
{
    /// <summary>
    /// One labelled section of the debug menu. It creates its fields from prefabs and looks them up
    /// by name.
    /// </summary>
    public class DebugMenuGroup : BaseObject
    {
        /// <summary>
        /// Keys must be unique. Adding a field under a name already in use throws from
        /// Dictionary.Add, after the field has already been instantiated.
        /// </summary>
        internal Dictionary<string, DebugMenuField> fields = new Dictionary<string, DebugMenuField>();

        public TMP_Text labelField;
        public DebugInputField inputFieldPrefab;
        public DebugInfoField infoFieldPrefab;
        public DebugToggleField toggleFieldPrefab;
        public DebugButtonField buttonFieldPrefab;


        /// <summary>
        /// Add new input field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="value">Value that input field will have by default.</param>
        /// <param name="validationType">Type of character validation which input will use.</param>
        /// <returns>Instantiated input field.</returns>
        internal DebugInputField AddInputField(string name, string label, string value, TMP_InputField.CharacterValidation validationType)
        {
            // The field is parented under this group, so it is laid out inside it.
            var instantiatedField = Instantiate(inputFieldPrefab, SelfTransform);
            instantiatedField.labelField.text = label;
            instantiatedField.inputField.characterValidation = validationType;

            // With a null or empty value, the prefab's default text is kept.
            if (!string.IsNullOrEmpty(value))
                instantiatedField.inputField.text = value;

            // The field is registered only after it is configured, so a duplicate name leaves an
            // orphaned field object in the scene.
            fields.Add(name, instantiatedField);
            return instantiatedField;
        }

        /// <summary>
        /// Add new input field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="value">Value that input field will have by default.</param>
        /// <param name="validationType">Type of character validation which input will use.</param>
        internal DebugInputField AddInputField(string name, string label, object value, TMP_InputField.CharacterValidation validationType)
        {
            // A null value throws NullReferenceException here.
            return AddInputField(name, label, value.ToString(), validationType);
        }

        /// <summary>
        /// Add new input field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="value">Value that input field will have by default.</param>
        /// <param name="validationType">Type of character validation which input will use.</param>
        internal DebugInputField AddInputField(string name, string label, int value, TMP_InputField.CharacterValidation validationType = TMP_InputField.CharacterValidation.Decimal)
        {
            return AddInputField(name, label, value.ToString(), validationType);
        }

        /// <summary>
        /// Add new input field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="value">Value that input field will have by default.</param>
        /// <param name="validationType">Type of character validation which input will use.</param>
        internal DebugInputField AddInputField(string name, string label, float value, TMP_InputField.CharacterValidation validationType = TMP_InputField.CharacterValidation.Decimal)
        {
            // "n3" gives three decimals with group separators, so 1234.5 shows as "1,234.500" in
            // the current culture. The separators and decimal mark can interfere with numeric
            // validation or parsing back.
            return AddInputField(name, label, value.ToString("n3"), validationType);
        }

        /// <summary>
        /// Add new info field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="value">Value that info field will have by default.</param>
        internal DebugInfoField AddInfoField(string name, string label, string value)
        {
            // Same creation rules as input fields: parented here, keyed by a unique name, and an
            // empty value keeps the prefab text.
            var instantiatedField = Instantiate(infoFieldPrefab, SelfTransform);
            instantiatedField.labelField.text = label;

            if (!string.IsNullOrEmpty(value))
                instantiatedField.infoField.text = value;

            fields.Add(name, instantiatedField);
            return instantiatedField;
        }

        internal DebugInfoField AddInfoField(string name, string label, object value)
        {
            // A null value throws NullReferenceException here.
            return AddInfoField(name, label, value.ToString());
        }

        internal DebugInfoField AddInfoField(string name, string label, int value)
        {
            return AddInfoField(name, label, value.ToString());
        }

        internal DebugInfoField AddInfoField(string name, string label, float value)
        {
            // Formatted like the float input overload, with three decimals and culture group
            // separators.
            return AddInfoField(name, label, value.ToString("n3"));
        }


        /// <summary>
        /// Add new toggle field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="value">Value that toggle field will have by default.</param>
        internal DebugToggleField AddToggleField(string name, string label, bool value)
        {
            // The toggle state is set before any listener is attached by the caller.
            var instantiatedField = Instantiate(toggleFieldPrefab, SelfTransform);
            instantiatedField.labelField.text = label;
            instantiatedField.toggleField.isOn = value;

            fields.Add(name, instantiatedField);
            return instantiatedField;
        }


        /// <summary>
        /// Add new button field.
        /// </summary>
        /// <param name="name">Name of field that will be used for the key under which to add the field into group.</param>
        /// <param name="label">Text for field label.</param>
        /// <param name="color">Button color.</param>
        /// <param name="onClick">Unity Action that will be triggered when this button is clicked.</param>
        internal DebugButtonField AddButtonField(string name, string label, Color color, UnityAction onClick)
        {
            // The color is applied to the button's image, so the button needs an Image graphic
            // assigned.
            var instantiatedField = Instantiate(buttonFieldPrefab, SelfTransform);
            instantiatedField.labelField.text = label;
            instantiatedField.buttonField.image.color = color;
            // The listener is added to the prefab clone's existing listeners. Any listeners the
            // prefab already has stay in place.
            instantiatedField.buttonField.onClick.AddListener(onClick);

            fields.Add(name, instantiatedField);
            return instantiatedField;
        }

        /// <summary>
        /// Set new text for specific input field, by key.
        /// </summary>
        /// <param name="name">Name of field used for the key under which the field into group is added.</param>
        /// <param name="value">New text for input field.</param>
        internal void SetInputFieldValue(string name, string value)
        {
            // An unknown name throws KeyNotFoundException. A name registered as a different field
            // kind makes the cast null, and the next line then throws NullReferenceException.
            var field = fields[name] as DebugInputField;
            field.inputField.text = value;
        }

        internal void SetInputFieldValue(string name, object value)
        {
            SetInputFieldValue(name, value.ToString());
        }

        internal void SetInputFieldValue(string name, int value)
        {
            SetInputFieldValue(name, value.ToString());
        }

        internal void SetInputFieldValue(string name, float value)
        {
            // Uses the same "n3" formatting as AddInputField, so a value round-trips to the same
            // text.
            SetInputFieldValue(name, value.ToString("n3"));
        }

        /// <summary>
        /// Set new text for specific info field, by key.
        /// </summary>
        /// <param name="name">Name of field used for the key under which the field into group is added.</param>
        /// <param name="value">New text for info field.</param>
        internal void SetInfoFieldValue(string name, string value)
        {
            // Same lookup rules: the name must exist and must be an info field.
            var field = fields[name] as DebugInfoField;
            field.infoField.text = value;
        }

        internal void SetInfoFieldValue(string name, object value)
        {
            SetInfoFieldValue(name, value.ToString());
        }

        internal void SetInfoFieldValue(string name, int value)
        {
            SetInfoFieldValue(name, value.ToString());
        }

        internal void SetInfoFieldValue(string name, float value)
        {
            SetInfoFieldValue(name, value.ToString("n3"));
        }

        /// <summary>
        /// Set new state for specific toggle field, by key.
        /// </summary>
        /// <param name="name">Name of field used for the key under which the field into group is added.</param>
        /// <param name="value">New state for toggle field.</param>
        internal void SetToggleFieldValue(string name, bool value)
        {
            // Setting isOn fires the toggle's onValueChanged listeners when the state changes.
            var field = fields[name] as DebugToggleField;
            field.toggleField.isOn = value;
        }

        /// <summary>
        /// Get text of input field, by key.
        /// </summary>
        /// <param name="name">Name of field used for the key under which the field into group is added.</param>
        internal string GetInputFieldValue(string name)
        {
            // Throws if the name is missing or belongs to another field kind.
            return (fields[name] as DebugInputField).inputField.text;
        }

        /// <summary>
        /// Get text of info field, by key.
        /// </summary>
        /// <param name="name">Name of field used for the key under which the field into group is added.</param>
        internal string GetInfoFieldValue(string name)
        {
            return (fields[name] as DebugInfoField).infoField.text;
        }

        /// <summary>
        /// The current state of the toggle field, by key.
        /// </summary>
        /// <param name="name">Name of field used for the key under which the field into group is added.</param>
        internal bool GetToggleFieldValue(string name)
        {
            return (fields[name] as DebugToggleField).toggleField.isOn;
        }
    }
}
