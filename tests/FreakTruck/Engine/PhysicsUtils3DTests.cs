/*
 * Covers Physics3DManager and the GameCollider3D and GameTrigger3D components. The first test
 * changes Physics.gravity and expects the manager's static gravity and gravityMagnitude copies to
 * follow after a frame. The second sends Unity's three collision messages and three trigger
 * messages to one object and expects each message to reach its matching callback, in the order
 * sent.
 */
using System.Collections.Generic;
using Alnolix.Unity.PhysicsUtils3D;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class PhysicsUtils3DTests : EngineTest
    {
        [Fact]
        public void Physics3DManagerKeepsItsGravityCopiesInStepWithPhysics()
        {
            Vector3 saved = Physics.gravity;
            try
            {
                Physics.gravity = new Vector3(0f, -9.81f, 0f);
                // Reading Current creates the manager, and after the next frame its copy is
                // expected to hold 9.81 to 4 decimal places.
                Physics3DManager manager = Physics3DManager.Current;
                Player.Frame();
                Assert.Equal(9.81f, Physics3DManager.gravityMagnitude, 4);

                // A second change checks that the copies are refreshed on later frames, not only
                // taken once.
                Physics.gravity = new Vector3(0f, -20f, 0f);
                Player.Frame();
                Assert.Equal(new Vector3(0f, -20f, 0f), Physics3DManager.gravity);
                Assert.Equal(20f, Physics3DManager.gravityMagnitude);
            }
            finally
            {
                Physics.gravity = saved;
            }
        }

        [Fact]
        public void GameCollidersAndTriggersHandTheirMessagesToTheirCallbacks()
        {
            GameObject body = new GameObject("body");
            GameCollider3D collider = body.AddComponent<GameCollider3D>();
            GameTrigger3D trigger = body.AddComponent<GameTrigger3D>();
            List<string> events = new List<string>();
            collider.collisionEnterCallback = c => events.Add("enter " + c.impulse.y);
            collider.collisionStayCallback = c => events.Add("stay " + c.impulse.y);
            collider.collisionExitCallback = c => events.Add("exit " + c.impulse.y);
            trigger.triggerEnterCallback = other => events.Add("trigger enter " + other.name);
            trigger.triggerStayCallback = other => events.Add("trigger stay " + other.name);
            trigger.triggerExitCallback = other => events.Add("trigger exit " + other.name);
            Player.Frame();
            // The collision has no contact points and an impulse of (0, 5, 0); each callback logs
            // impulse.y, which gives the "5" in the expected entries.
            Collision hit = new Collision(new ContactPoint[0], new Vector3(0f, 5f, 0f));
            Collider wall = new GameObject("wall").AddComponent<BoxCollider>();

            // With DontRequireReceiver, a message that no component handles is not an error.
            foreach (string message in new[] { "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit" })
                body.SendMessage(message, hit, SendMessageOptions.DontRequireReceiver);
            foreach (string message in new[] { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" })
                body.SendMessage(message, wall, SendMessageOptions.DontRequireReceiver);

            // By the end the collider component is expected to be disabled, and all three of its
            // callbacks are still expected to have run.
            Assert.False(collider.enabled);
            Assert.Equal(new[]
            {
                "enter 5", "stay 5", "exit 5", "trigger enter wall", "trigger stay wall", "trigger exit wall"
            }, events);
        }
    }
}
