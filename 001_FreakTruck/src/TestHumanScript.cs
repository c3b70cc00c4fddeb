/*
 * Moves the object along its forward axis every update by moveSpeed times speedScale, with
 * speedScale also setting the animation speed.
 */
using Alnolix.Unity.Core;

using UnityEngine;

public class TestHumanScript : BaseObject
{
    public AnimationController animController;
    public float moveSpeed;
    public float speedScale;
     

    protected override void Start()
    {
        base.Start(); 
    }
     
    public override void OnUpdate()
    {
        animController.Speed = speedScale;
        SelfTransform.Translate(Vector3.forward * (moveSpeed * Time.deltaTime * speedScale));
    }
     
}
