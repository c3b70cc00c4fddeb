/*
 * Runs the two mode animations while the window is open. OpenWindow opens the base window first
 * and then starts both animations. OnWindowClosed stops both animations before it passes the close
 * to the base.
 */
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck
{
    public class GameModeWindow : UIWindow
    {
        public AnimationController companyAnim;
        public AnimationController freeAnim;

        public override void OpenWindow()
        {
            base.OpenWindow();
            this.companyAnim.IsPlaying = true;
            this.freeAnim.IsPlaying = true;
        }
        protected override void OnWindowClosed()
        {
            this.companyAnim.IsPlaying = false;
            this.freeAnim.IsPlaying = false;
            base.OnWindowClosed();
        }
    }
}
