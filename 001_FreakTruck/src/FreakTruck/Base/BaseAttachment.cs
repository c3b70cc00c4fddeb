/*
 * Base for attachable objects that carry a type tag and a health value and take part in pooling
 * through IReusable. The interface members forward to virtual members, so subclasses can change
 * how health and pooling behave. Each ResetAttachment call raises spawnCount, so the count tracks
 * returns to the pool rather than reuses.
 */
using UnityEngine;
using FreakTruck.Base;
using Alnolix.Unity.Core;

namespace FreakTruck.Base
{
  public class BaseAttachment : BaseObject, IHealth, IReusable
  {
    [SerializeField] protected TypeElement type;
    [SerializeField] protected float health;

    #region IReusable
    protected int spawnCount;
    private bool isActive;
    #endregion

    protected GameObject root;
    public TypeElement Type { get { return type; } }

    #region IHealth
    float IHealth.Health { get { return Health; } }
    void IHealth.SetHealth(float health)
    {
      SetHealth(health);
    }
    void IHealth.AddHealth(float health)
    {
      AddHealth(health);
    }
    #endregion
    public float Health { get { return health; } }
    public virtual void SetHealth(float health)
    {
      this.health = health;
    }
    public virtual void AddHealth(float health)
    {
      this.health += health;
    }

    #region IReusable
    bool IReusable.IsActive { get { return IsActive; } }
    int IReusable.SpawnCount { get { return spawnCount; } }
    void IReusable.Reset()
    {
      ResetAttachment();
    }
    void IReusable.Reuse()
    {
      ReuseAttachment();
    }
    internal virtual bool IsActive
    {
      get { return isActive; }
    }
    #endregion

    /// <summary>
    /// spawnCount rises on reset, not on reuse, so after n resets it equals n.
    /// </summary>
    internal virtual void ResetAttachment()
    {
      isActive = false;
      spawnCount++;
    }
    internal virtual void ReuseAttachment()
    {
      isActive = true;
    }
  }
}
