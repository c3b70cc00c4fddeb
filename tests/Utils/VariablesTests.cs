/*
 * Tests the static Variables store: named groups of text variables with fallback lookups,
 * preparing text for string.Format, and a keyed transform that undoes itself.
 */
using System.Collections.Generic;
using Alnolix.Utils;
using Xunit;

namespace Tests.Utils
{
    // Variables is global state that the game reads too, so these run with the engine tests, never beside them.
    [Collection("Engine")]
    public class VariablesTests
    {
        [Fact]
        public void TextVarGroups_AddGetUpdateRemoveClear()
        {
            var group = new Dictionary<string, string> { { "a", "1" } };
            var fallback = new Dictionary<string, string>();
            Variables.AddTextVars("vars-test", group);
            Assert.True(Variables.HasTextVars("vars-test"));
            // The store keeps the same dictionary instance, and a missing group returns the given
            // fallback instance.
            Assert.Same(group, Variables.GetTextVars("vars-test"));
            Assert.Same(fallback, Variables.GetTextVars("vars-none", fallback));

            Variables.AddTextVar("vars-test", "b", "2");
            Assert.True(Variables.HasTextVar("vars-test", "b"));
            Variables.UpdateTextVar("vars-test", "b", "3");
            Assert.Equal("3", Variables.GetTextVar("vars-test", "b"));
            // The default is used only when the group or the key is missing.
            Assert.Equal("3", Variables.GetTextVar("vars-test", "b", "d"));
            Assert.Equal("d", Variables.GetTextVar("vars-test", "c", "d"));
            Assert.Equal("d", Variables.GetTextVar("vars-none", "b", "d"));

            Variables.RemoveTextVar("vars-test", "b");
            Assert.False(Variables.HasTextVar("vars-test", "b"));
            // Removing a group returns whether it was there: true the first time, false once it is
            // gone.
            Assert.True(Variables.RemoveTextVars("vars-test"));
            Assert.False(Variables.RemoveTextVars("vars-test"));

            Variables.AddTextVars("vars-test", group);
            Variables.ClearTextVars();
            Assert.False(Variables.HasTextVars("vars-test"));
        }

        [Fact]
        public void PrepareTextToFormat_LeavesOnlyNumberedPlacesToFormat()
        {
            var text = Variables.PrepareTextToFormat("{0}, {name}, {}, {a1}, {1}");
            // Only the numbered items {0} and {1} are filled; the named, empty and mixed braces
            // come through literally.
            Assert.Equal("x, {name}, {}, {a1}, y", string.Format(text, "x", "y"));
        }

        [Fact]
        public void EncryptOrDecrypt_RoundTripsWithItsKey()
        {
            var secret = Variables.EncryptOrDecrypt("money=1500", "key");
            Assert.NotEqual("money=1500", secret);
            // The same call with the same key undoes it, and a different key doesn't. Empty text
            // stays empty.
            Assert.Equal("money=1500", Variables.EncryptOrDecrypt(secret, "key"));
            Assert.NotEqual("money=1500", Variables.EncryptOrDecrypt(secret, "kez"));
            Assert.Equal("", Variables.EncryptOrDecrypt("", "key"));
        }
    }
}
