/*
 * Shows a level's info window. Its go button first steps through the mission sketches, one per
 * press, and then tries to start the selected map level. Closing hides whichever of the map's text
 * or image level windows is open.
 */
using FreakTruck.Garage;
using FreakTruck.MainScene;
using FreakTruck.UI;
using Alnolix.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck
{
    public class LevelInfoWindow : UIWindow
    {
        public FreakTruck.UI.FakeShadowedText titleField, infoField;
        public Image incompleteImage, completeImage, lockImage;
        public BaseGarageButton closeButton, goButton;
        public FreakTruck.UI.FakeShadowedText goButtonField;
        public RectTransform imageCont;

        /// <summary>
        /// sketchNum is the index of the next sketch to show. A null sketches list is treated as
        /// having no sketches.
        /// </summary>
        internal int sketchNum;
        internal List<MissionSketch> sketches;
        protected override void Awake()
        {
            base.Awake();
            goButton.button.onClick.AddListener(Go);
            closeButton.button.onClick.AddListener(Close);
        }
        public override void OpenWindow()
        {
            base.OpenWindow();
            ShowNextSketch();
        }
        /// <summary>
        /// Returns false when no sketch is left, setting the go label to the drive text. Otherwise
        /// it shows the next sketch and returns true.
        /// </summary>
        internal bool ShowNextSketch()
        {
            if (sketches == null || sketchNum >= sketches.Count)
            {
                goButtonField.SetText(Variables.GetTextVar("main", "drive") + "!");
                return false;
            }
            // Detaches the old sketch before destroying it, so childCount drops at once and the
            // loop ends.
            while (imageCont.childCount > 0)
            {
                Transform child = imageCont.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
            var mission = Instantiate(sketches[sketchNum], imageCont);
            mission.SelfTransform.localScale = Vector3.one;
            mission.InitSketch();
            sketchNum++;
            // With two sketches, the first press shows "ok" and the second shows the drive text,
            // because the final sketch leads straight to the level.
            if (sketchNum >= sketches.Count)
                goButtonField.SetText(Variables.GetTextVar("main", "drive") + "!");
            else
                goButtonField.SetText(Variables.GetTextVar("main", "ok"));
            return true;
        }
        /// <summary>
        /// Each press shows the next sketch if one is left. Only after all sketches does the press
        /// check the selected point's status and start the game.
        /// </summary>
        void Go()
        {
            if (ShowNextSketch())
                return;
            MapLevelPoint nextPoint = CompanyMap.Current.selectedPoint;
            if (nextPoint.status == MapLevelStatus.Disable)
            {
                CompanyMap.Current.needAnyWindow.InitWindow(Variables.GetTextVar("main", "prevLevels"),
                     Variables.GetTextVar("main", "ok"), null, CompanyMap.Current.needAnyWindow.CloseWindow);
                return;
            }
            // A blocked point runs its blockedAction, if one is set, and does not start the level.
            if (nextPoint.blocked)
            {
                if (nextPoint.blockedAction != null)
                    nextPoint.blockedAction();
                return;
            }
            else
            {
                // Resets the mission's progress before starting, so each attempt begins fresh.
                nextPoint.mission.ResetProgress();
                CompanyMap.Current.GotoGame(nextPoint.mission, nextPoint.levelNum);
            }
        }
        /// <summary>
        /// Closes the text and image level windows, whichever are active.
        /// </summary>
        void Close()
        {
            if (CompanyMap.Current.textLevelWindow.gameObject.activeSelf == true)
                CompanyMap.Current.textLevelWindow.CloseWindow();
            if (CompanyMap.Current.imageLevelWindow.gameObject.activeSelf == true)
                CompanyMap.Current.imageLevelWindow.CloseWindow();
        }
    }
}
