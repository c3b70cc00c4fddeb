/*
 * ScriptableObject asset for one skin: display name, icon and colour, texture, availability flags,
 * money price, unlock thresholds and a stored health value. It acts as an IBonusKitReward by
 * exposing partsToOpen, addonType and chanceBuffer, and it always reports itself as a skin. It
 * also acts as an IHealth whose explicit members forward to the public virtual Health, SetHealth
 * and AddHealth, so a derived class that overrides those changes behaviour through the interface
 * too.
 */
using UnityEngine;
using Alnolix.Utils;

namespace FreakTruck.Base
{
	public class BaseSkin : ScriptableObject, IHealth, IBonusKitReward {

		public string skinName;
		public Color iconColor = Color.white;
		public Texture2D texture;
		public Sprite icon;
		/// <summary>
		/// The attribute passes the Availability enum type to whatever draws this field.
		/// </summary>
		[BitMask(typeof(BaseAddon.Availability))]
		public BaseAddon.Availability availability;

		public int moneyPrice;

		public int spannerToOpen = -1;
		public int partsToOpen = -1;
		public int levelToOpen = -1;
		public int starsToOpen = -1;

		internal int chanceBuffer;

		public BaseAddon.AddonType addonType;

		[SerializeField]protected float health;

		internal string nameBuffer = string.Empty;
		internal string carIdBuffer = string.Empty;

		int IBonusKitReward.PartsToOpen {
			get {
				return partsToOpen;
			}
		}

		BaseAddon.AddonType IBonusKitReward.AddonType {
			get {
				return addonType;
			}
		}

		int IBonusKitReward.ChanceBuffer {
			get {
				return chanceBuffer;
			}
		}

		bool IBonusKitReward.IsSkin {
			get {
				return true;
			}
		}

		float IHealth.Health {
			get {
				return Health;
			}
		}
		/// <summary>
		/// Goes through the virtual method rather than the field, so any override also runs here.
		/// </summary>
		void IHealth.SetHealth (float health)
		{
			SetHealth (health);
		}
		void IHealth.AddHealth (float health)
		{
			AddHealth (health);
		}

		public float Health
		{
			get
			{
				return health;
			}
		}
		public virtual  void SetHealth(float health)
		{
			this.health = health;
		}
		public virtual void AddHealth(float health)
		{
			this.health += health;
		}
    }
}
