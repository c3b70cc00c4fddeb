// Stand-in for the VK plugin's VKShare (com.playGenesis.VkUnityPlugin). Built with the game, not in
// Stubs.csproj: it answers through the game's own VKRequest. Nobody is logged in, so no post is
// made and the answer carries VK's authorization error.
using System;
using System.Collections.Generic;

namespace com.playGenesis.VkUnityPlugin
{
    public class VKShare
    {
        private readonly Action<VKRequest> onFinish;

        public VKShare(Action<VKRequest> onFinish, string message, List<ShareImage> images)
        {
            this.onFinish = onFinish;
        }

        public void Share()
        {
            if (onFinish != null)
                onFinish(new VKRequest { error = new Error { error_code = 5, error_msg = "User authorization failed" } });
        }
    }
}
