/*
 * Takes the static Variables store through the life of one text-variable group: add, query,
 * update, read with and without a default, prepare for formatting, remove and clear. It also runs
 * EncryptOrDecrypt twice with one key, the second call being used to decrypt.
 */
using System;
using System.Collections.Generic;
using Alnolix.Utils;

namespace Examples
{
    /// <summary>
    /// Text-variable groups, a text prepared for string.Format, and a value encrypted and decrypted with a key.
    /// </summary>
    internal static class VariablesExample
    {
        public static void Run()
        {
            // The greeting mixes a named placeholder, {name}, with a positional one, {0}.
            Variables.AddTextVars("main", new Dictionary<string, string> { { "greeting", "Hello, {name}! You have {0} coins." } });
            Variables.AddTextVar("main", "title", "Garage");
            Console.WriteLine("has group main: " + Variables.HasTextVars("main") + ", has title: " + Variables.HasTextVar("main", "title"));
            Variables.UpdateTextVar("main", "title", "Big garage");
            Console.WriteLine("title: " + Variables.GetTextVar("main", "title"));
            Console.WriteLine("missing with default: " + Variables.GetTextVar("main", "missing", "(default)"));

            var text = Variables.PrepareTextToFormat(Variables.GetTextVar("main", "greeting"));
            Console.WriteLine("prepared: " + text);
            // string.Format throws FormatException on braces that are not a valid index, so this
            // line works only if PrepareTextToFormat leaves no such braces.
            Console.WriteLine("formatted: " + string.Format(text, 42));

            var secret = Variables.EncryptOrDecrypt("money=1500", "key");
            // The encrypted text is shown as hex of its UTF-8 bytes, since its characters may not
            // be printable.
            Console.WriteLine("encrypted: " + BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(secret)));
            Console.WriteLine("decrypted: " + Variables.EncryptOrDecrypt(secret, "key"));

            Variables.RemoveTextVar("main", "title");
            Console.WriteLine("title removed: " + !Variables.HasTextVar("main", "title"));
            // Removes every group, so the check below prints False.
            Variables.ClearTextVars();
            Console.WriteLine("cleared, has group main: " + Variables.HasTextVars("main"));
        }
    }
}
