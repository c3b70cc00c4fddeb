/*
 * Controls a driver part flung out of a destroyed vehicle. When reused it loops its motorbike
 * animation and shows splat and blood effects that follow it. It then either copies the car's
 * physics motion or is launched up and forward.
 */
using FreakTruck.Base;
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck {
    public class AIVehicleDriver : AIVehiclePart {
        public AnimationController animController;
        public DelayEffect splatPrefab, bloodPrefab;

        void ShowSplatEffect() {
            DelayEffect delayEffect = levelManager.ShowDelayEffect(splatPrefab, SelfTransform.position);
            delayEffect.SetFollowObject(this, SelfTransform);
            delayEffect = levelManager.ShowDelayEffect(bloodPrefab, SelfTransform.position);
            delayEffect.SetFollowObject(this, SelfTransform);
        }

        #region Reuse funcs

        internal override void ReusePart() {
            base.ReusePart();
            animController.SetNormalizedTime("motoAnim", 0);
            animController.IsLoop = true;
            animController.IsPlaying = true;

            ShowSplatEffect();
        }

        internal override void ResetPart() {
            base.ResetPart();

            animController.IsPlaying = false;
        }

        #endregion

        /// <summary>
        /// A car on physics that is moving along z passes its velocity to the driver, along with
        /// its spin plus random x and z spin. Otherwise the driver gets a fixed upward and forward
        /// push, plus the sideways part of the car's heading.
        /// </summary>
        internal override void InitForce(AIVehicle car) {
            if (car.hasRigBody) {
                if (car.rigBody.velocity.z != 0) {
                    rigBody.velocity = car.rigBody.velocity;
                    Vector3 carOmega = car.rigBody.angularVelocity;
                    carOmega.x += UnityEngine.Random.Range(-0.25f, 0.25f) * 100000;
                    carOmega.z += UnityEngine.Random.Range(-0.25f, 0.25f) * 100000;
                    rigBody.angularVelocity = carOmega;
                    return;
                }
            }

            Vector3 direction = car.SelfTransform.forward;
            direction.y = 1;
            direction.z = 1;
            rigBody.AddForce(new Vector3(direction.x * 10000, direction.y * 10000, direction.z * 10000));
            Vector3 omega = rigBody.angularVelocity;
            omega.x *= UnityEngine.Random.Range(0.25f, 0.75f) * 100000;
            omega.z *= UnityEngine.Random.Range(0.25f, 0.75f) * 100000;
            rigBody.angularVelocity = omega;
        }
    }
}
