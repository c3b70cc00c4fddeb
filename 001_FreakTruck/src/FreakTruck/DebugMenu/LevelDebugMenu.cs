/*
 * Opens and closes the level's debug panel, freezing play while it is open. It also creates named
 * DebugMenuGroup sections inside its scroll content, and each group name can be added only once.
 */
using System.Collections.Generic;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.DebugMenu
{
    public class LevelDebugMenu : BaseObject
    {
        internal Dictionary<string, DebugMenuGroup> groups = new Dictionary<string, DebugMenuGroup>();

        public ScrollRect scrollRect;
        public Button menuButton;
        public DebugMenuGroup groupPrefab;

        public void OpenOrCloseMenu()
        {
            // The panel's active state serves as the open flag, so each call toggles the menu.
            if (scrollRect.gameObject.activeSelf)
            {
                LevelManager.Current.isGameOver = false;
                scrollRect.gameObject.SetActive(false);
                LevelManager.Current.pauseStates.Remove("debugMenu");

                // Normal speed returns only when no other pause entry remains; with timeSlowdown 2
                // the time scale becomes 0.5.
                if (LevelManager.Current.pauseStates.Count == 0)
                    Time.timeScale = 1 / LevelManager.Current.timeSlowdown;
            }
            else
            {
                // isGameOver is set while the menu is open and cleared again on close.
                LevelManager.Current.isGameOver = true;
                scrollRect.gameObject.SetActive(true);
                Time.timeScale = 0.001f;
                // Add throws if the key is already present.
                LevelManager.Current.pauseStates.Add("debugMenu", true);
            }
        }

        internal DebugMenuGroup AddGroup(string name)
        {
            var instantiatedGroup = Instantiate(groupPrefab, scrollRect.content);
            instantiatedGroup.labelField.text = name;
            // A duplicate group name throws ArgumentException, after the copy has already been
            // instantiated.
            groups.Add(name, instantiatedGroup);
            return instantiatedGroup;
        }

        internal DebugMenuGroup GetGroup(string name)
        {
            // Throws KeyNotFoundException for a name that was never added.
            return groups[name];
        }
    }
}
