using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Alnolix.Utils {
    public class Variables {

        private static Dictionary<string, Dictionary<string, string>> testVars = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Prepare text to be used by the text vars formatter.
        /// 
        /// It will escape every curly bracket pair whose content is not only digits.
        /// </summary>
        public static string PrepareTextToFormat(string text)
        {
            // Doubles the braces around any content that is not only digits, so string.Format
            // keeps them as literal text. For example, "Hi {name} {0}" becomes "Hi {{name}} {0}".
            // Empty "{}" and "{ 0}" are escaped too, and nested braces are not matched.
            return Regex.Replace(text, @"\{(([^0-9{}]*)|([^{}]*[^0-9{}]+[^{}]*))\}", "{$&}");
        }

        #region group

        /// <summary>
        /// Adds a new group of vars.
        /// </summary>
        public static void AddTextVars(string groupName, Dictionary<string, string> varsGroup)
        {
            // The caller's dictionary is stored by reference, not copied. A duplicate group name
            // throws ArgumentException.
            testVars.Add(groupName, varsGroup);
        }

        /// <summary>
        /// Verifies if exists a group with the given name.
        /// </summary>
        public static bool HasTextVars(string groupName)
        {
            return testVars.ContainsKey(groupName);
        }

        /// <summary>
        /// Removes the group with the given name.
        /// </summary>
        public static bool RemoveTextVars(string groupName)
        {
            return testVars.Remove(groupName);
        }

        /// <summary>
        /// Gets the group with the given name.
        /// </summary>
        public static Dictionary<string, string> GetTextVars(string groupName)
        {
            // Throws KeyNotFoundException if the group is missing.
            return testVars[groupName];
        }

        /// <summary>
        /// Gets the group with the given name.
        /// If group not exists the function will return the defaultValue param. 
        /// </summary>
        public static Dictionary<string, string> GetTextVars(string groupName, Dictionary<string, string> defaultValue)
        {
            if (testVars.ContainsKey(groupName))
            {
                return testVars[groupName];
            }
            else
                return defaultValue;
        }

        #endregion

        #region item

        /// <summary>
        /// Verifies if the group contains an item with the given name.
        /// </summary>
        public static bool HasTextVar(string groupName, string varName)
        {
            // This and the item methods below need the group to exist, or they throw
            // KeyNotFoundException.
            return testVars[groupName].ContainsKey(varName);
        }

        /// <summary>
        /// Adds a new item with the given name in selected group.
        /// </summary>
        public static void AddTextVar(string groupName, string varName, string value)
        {
            // Throws if the item already exists, unlike UpdateTextVar.
            testVars[groupName].Add(varName, value);
        }

        /// <summary>
        /// Updates the item with the given name in selected group.
        /// </summary>
        public static void UpdateTextVar(string groupName, string varName, string value)
        {
            // Adds the item when it is missing instead of throwing.
            testVars[groupName][varName] = value;
        }

        /// <summary>
        /// Removes the item with the given name in selected group.
        /// </summary>
        public static void RemoveTextVar(string groupName, string varName)
        {
            // A missing item is ignored.
            testVars[groupName].Remove(varName);
        }

        /// <summary>
        /// Gets the value of the item with the given name in selected group.
        /// </summary>
        public static string GetTextVar(string groupName, string varName)
        {
            return testVars[groupName][varName];
        }

        /// <summary>
        /// Gets the value of the item with the given name in selected group.
        /// If the value not exists will return the defaultValue param.
        /// </summary>
        public static string GetTextVar(string groupName, string varName, string defaultValue)
        {
            // This overload never throws for a missing group or item.
            if (testVars.ContainsKey(groupName))
            {
                var group = testVars[groupName];
                if (group.ContainsKey(varName))
                {
                    return group[varName];
                }
            }
            return defaultValue;
        }

        #endregion

        /// <summary>
        /// Clears all groups.
        /// </summary>
        public static void ClearTextVars()
        {
            testVars.Clear();
        }

        #region Vars encrypt/decrypt logic

        /// <summary>
        /// Encrypt or decrypt a string
        /// </summary>
        /// <param name="value">Value to crypt or decrypt</param>
        /// <param name="key">Crypt key (used on get the bytes)</param>
        /// <returns>An encrypted string</returns>
        public static string EncryptOrDecrypt(string value, string key)
        {
            // Null or empty values return before the key is read, so an empty key only throws on
            // non-empty input.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            else
            {
                StringBuilder sbRetval = new StringBuilder();

                for (int x = 0; x < value.Length; x++)
                {
                    // XOR with the key repeated over the value, so calling again with the same key
                    // restores the text. A 5-char value uses key indices 0,1,0,1,0 for a 2-char
                    // key. An empty key throws DivideByZeroException.
                    sbRetval.Append((char)(value[x] ^ key[x % key.Length]));
                }
                return sbRetval.ToString();
            }
        }

        #endregion
    }
}
