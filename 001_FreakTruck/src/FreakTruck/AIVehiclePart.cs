/*
 * Manages pooled physics debris from AI vehicles. Init adds a Rigidbody, enables and registers the
 * collider, and caches the LevelManager. InitForce then throws the piece with a random impulse or
 * one taken from a human. ReusePart and ResetPart move the piece between
 * LevelManager.spawnedCarsParts and a queue in LevelManager.cachedCarsParts, keyed first by car
 * prefab and then by part number. ReusePart also starts a delayed coroutine that calls ResetPart,
 * and ResetPart cancels any such pending coroutine before parking the body. Init must run before
 * the reuse and force methods, because they use rigBody and levelManager.
 */
using UnityEngine;
using System.Collections;
using FreakTruck.Base;
using System.Collections.Generic;
using Alnolix.Unity.Core;
using System;

namespace FreakTruck
{
  public class AIVehiclePart : BaseObject, IReusable, IPhysical
  {
    [SerializeField] internal BoxCollider corpusCollider;
    [SerializeField] internal float scoreBonus;
    protected List<string> gameTagStrings = new List<string>();
    protected GameTag gameTags;
    protected List<string> internalCombo = new List<string>();
    protected List<string> externalCombo = new List<string>();
    public float baseHealth;

    //IReusable
    protected IEnumerator delayResetAction;
    internal IPhysical carPrefab;
    internal int partNum;
    internal Rigidbody rigBody;
    protected LevelManager levelManager;
    protected int spawnCount;
    protected bool isActive;

    /// <summary>
    /// Points corpusCollider at this object's BoxCollider, adding a disabled one if none exists,
    /// and reports whether anything changed. base.InitComponents() is the left operand of ||, so it
    /// runs even when isChanged is already true.
    /// </summary>
    protected override bool InitComponents()
    {
      bool isChanged = false;

      BoxCollider coll = GetComponent<BoxCollider>();
      if (coll == null)
      {
        // A newly added collider starts disabled; EnableColliders is what turns it on and
        // registers it.
        corpusCollider = coll = gameObject.AddComponent<BoxCollider>();
        corpusCollider.enabled = false;
        isChanged = true;
      }
      else if (corpusCollider != coll)
      {
        corpusCollider = coll;
        isChanged = true;
      }

      return base.InitComponents() || isChanged;
    }
    #region IReusable
    bool IReusable.IsActive { get { return IsActive; } }
    int IReusable.SpawnCount { get { return SpawnCount; } }
    void IReusable.Reset()
    {
      ResetPart();
    }
    void IReusable.Reuse()
    {
      ReusePart();
    }
    internal virtual bool IsActive
    {
      get { return isActive; }
    }
    internal virtual int SpawnCount
    {
      get { return spawnCount; }
    }
    #endregion

    /// <summary>
    /// Adds the Rigidbody rather than looking one up, so it is meant to run once per piece before
    /// any reuse or force call.
    /// </summary>
    internal void Init(int num, IPhysical pref)
    {
      partNum = num;
      carPrefab = pref;

      rigBody = gameObject.AddComponent<Rigidbody>();
      rigBody.mass = 10;
      rigBody.interpolation = RigidbodyInterpolation.Interpolate;
      // A zero sleep threshold keeps the body from falling asleep, so it keeps being simulated
      // even when nearly still.
      rigBody.sleepThreshold = 0;

      // Besides enabling the collider, this records it in LevelManager.Current.colliderObjects.
      EnableColliders();

      levelManager = LevelManager.Current;
    }
    /// <summary>
    /// The vehicle argument is not used; the piece gets the plain random impulse at strength 1.
    /// </summary>
    internal virtual void InitForce(AIVehicle car)
    {
      InitForce(1f);
    }
    /// <summary>
    /// If the human is moving along z, the piece takes the human's velocity and spin, plus a random
    /// extra of up to ±25000 (0.25 × 100000) on the x and z spin axes. Otherwise it is pushed along
    /// the human's forward x with y and z forced to 1, giving a force of (forward.x × 10000, 10000,
    /// 10000).
    /// </summary>
    internal virtual void InitForce(AIHuman human)
    {
      if (human.hasRigBody && human.rigBody.velocity.z != 0)
      {
        rigBody.velocity = human.rigBody.velocity;
        Vector3 angVel = human.rigBody.angularVelocity;
        angVel.x += UnityEngine.Random.Range(-.25f, .25f) * 100000;
        angVel.z += UnityEngine.Random.Range(-.25f, .25f) * 100000;
        rigBody.angularVelocity = angVel;
      }
      else
      {
        Vector3 dir = human.SelfTransform.forward;
        dir.y = 1;
        dir.z = 1;
        rigBody.AddForce(new Vector3(dir.x * 10000, dir.y * 10000, dir.z * 10000));

        Vector3 angVel = rigBody.angularVelocity;
        // Scales the current spin rather than adding to it, so the result depends on the body's
        // present angular velocity; a body with zero x and z spin keeps zero.
        angVel.x *= UnityEngine.Random.Range(.25f, .75f) * 100000;
        angVel.z *= UnityEngine.Random.Range(.25f, .75f) * 100000;
        rigBody.angularVelocity = angVel;
      }
    }
    /// <summary>
    /// Direction is a random point inside the unit sphere scaled by impulsPower, so the force
    /// magnitude is at most 10000 × impulsPower. A random yaw spin of up to ±100000 is added.
    /// </summary>
    internal virtual void InitForce(float impulsPower = 1)
    {
      Vector3 dir = UnityEngine.Random.insideUnitSphere * impulsPower;
      rigBody.AddForce(new Vector3(dir.x * 10000, dir.y * 10000, dir.z * 10000));

      Vector3 angVel = rigBody.angularVelocity;
      angVel.y += UnityEngine.Random.Range(-1f, 1f) * 100000;
      rigBody.angularVelocity = angVel;
    }
    /// <summary>
    /// Deactivates the piece, freezes it and moves it out of play to z = -1000, then returns it to
    /// the pool. For example, the first reset of part 2 of a prefab with no pool entry creates
    /// cachedCarsParts[prefab] = {2: queue} and enqueues this piece there.
    /// </summary>
    internal virtual void ResetPart()
    {
      isActive = false;

      if (delayResetAction != null)
      {
        EndAction(delayResetAction);
        delayResetAction = null;
      }
      
      rigBody.isKinematic = true;
      rigBody.detectCollisions = false; 
      SelfTransform.position = new Vector3(0, 0, -1000);

      levelManager.spawnedCarsParts.Remove(this);
      Dictionary<int, Queue<AIVehiclePart>> dict;
      Queue<AIVehiclePart> queue = null;
      if (!levelManager.cachedCarsParts.TryGetValue(carPrefab, out dict))
      {
        queue = new Queue<AIVehiclePart>();
        levelManager.cachedCarsParts.Add(carPrefab, new Dictionary<int, Queue<AIVehiclePart>> { { partNum, queue } });
      }
      else if (!dict.TryGetValue(partNum, out queue))
      {
        queue = new Queue<AIVehiclePart>();
        dict.Add(partNum, queue);
      }

      queue.Enqueue(this);
    }
    /// <summary>
    /// Reverses ResetPart's physics and list changes but leaves the position alone. It keeps the
    /// coroutine handle so a later ResetPart can cancel the pending automatic reset.
    /// </summary>
    internal virtual void ReusePart()
    {
      isActive = true;

      rigBody.isKinematic = false;
      rigBody.detectCollisions = true;

      levelManager.spawnedCarsParts.Add(this);
      delayResetAction = BeginAction(DelayReset());
    }
    protected virtual IEnumerator DelayReset()
    {
      yield return 5f;
      ResetPart();
    }

    #region IPhysical
    PhysicalObjectType IPhysical.ObjectType { get { return ObjectType; } }
    float IPhysical.ScoreBonus { get { return scoreBonus; } }
    bool IPhysical.ComboEnabled { get { return ComboEnabled; } }
    GameTag IPhysical.GameTags { get { return GameTags; } }
    List<string> IPhysical.GameTagStrings { get { return GameTagStrings; } }
    List<string> IPhysical.InternalCombo { get { return InternalCombo; } set { InternalCombo = value; } }
    List<string> IPhysical.ExternalCombo { get { return ExternalCombo; } set { ExternalCombo = value; } }
    bool IPhysical.CheckCombo(IPhysical otherObject) { return CheckCombo(otherObject); }
    void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
    {
      OnStartCollision(thisCollider, otherCollider, point, normal, impule, otherObject);
    }
    TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
    {
      return GetCollisionElement(thisCollider, point, normal);
    }
    bool IPhysical.CollidersEnabled { get { return CollidersEnabled; } }
    void IPhysical.DisableColliders()
    {
      DisableColliders();
    }
    void IPhysical.EnableColliders()
    {
      EnableColliders();
    }
    #endregion

    #region AI vehicle methods
    /// <summary>
    /// Default IPhysical behaviour for a plain part: it is typed as VehiclePart, combo is enabled,
    /// CheckCombo always fails, collisions trigger nothing, and every hit is reported as Body.
    /// </summary>
    internal virtual PhysicalObjectType ObjectType
    {
      get { return PhysicalObjectType.VehiclePart; }
    }
    internal virtual bool ComboEnabled
    {
      get { return true; }
    }
    internal virtual GameTag GameTags
    {
      get { return gameTags; }
    }
    internal virtual List<string> GameTagStrings
    {
      get { return gameTagStrings; }
    }
    internal virtual List<string> InternalCombo
    {
      get { return internalCombo; }
      set { internalCombo = value; }
    }
    internal virtual List<string> ExternalCombo
    {
      get { return externalCombo; }
      set { externalCombo = value; }
    }
    internal virtual bool CheckCombo(IPhysical otherObject)
    {
      return false;
    }
    internal virtual void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule,
      IPhysical otherObject)
    { 
    }
    internal virtual TypeElement GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
    {
      return TypeElement.Body;
    }
    internal virtual bool CollidersEnabled { get { return collidersEnabled; } }
    protected bool collidersEnabled;
    /// <summary>
    /// collidersEnabled and the colliderObjects entry are updated together with collider.enabled,
    /// so these three values stay in step.
    /// </summary>
    public virtual void DisableColliders()
    {
      corpusCollider.enabled = false;
      LevelManager.Current.colliderObjects.Remove(corpusCollider.gameObject);
      collidersEnabled = false;
    }
    public virtual void EnableColliders()
    {
      corpusCollider.enabled = true;
      // colliderObjects maps the collider's GameObject back to this part.
      LevelManager.Current.colliderObjects.Add(corpusCollider.gameObject, this);
      collidersEnabled = true;
    }
    #endregion
  }
}
