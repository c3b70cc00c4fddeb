/*
 * Holds one input event with its phase, raw touch, screen point and id. It also carries either 3D
 * ray and hit data, a 2D collider and world point, or nothing at all for an empty record. Its
 * public fields are readonly. The target and transObject references change only on copies made by
 * the CloneWithTransObject methods, which use a shallow MemberwiseClone.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Alnolix.Unity.Core;


namespace Alnolix.Unity.Core {
	public class TouchData : ICloneable {
		private GameObject target;
		private Collider2D targetCollider2D;
		private Collider targetCollider;
		private GameObject transObject;
		public readonly TouchPhase phase;
		public readonly Touch touch;
		public readonly Vector2 screenPoint;
		public readonly int touchId;
		public readonly bool is2d;
		public readonly bool isEmpty;
		public readonly Ray ray;
		public readonly RaycastHit hit;
		public readonly Vector2 worldPoint;

		/// <summary>
		/// 3D hit: is2d stays false, and worldPoint and targetCollider2D keep their defaults.
		/// </summary>
		public TouchData(GameObject target, Collider targetCollider, TouchPhase phase, Touch touch, Vector2 screenPoint, int touchId, Ray ray, RaycastHit hit) {
			this.target = target;
			this.targetCollider = targetCollider;
			this.phase = phase;
			this.touch = touch;
			this.screenPoint = screenPoint;
			this.touchId = touchId;
			this.ray = ray;
			this.hit = hit;
		}

		/// <summary>
		/// 2D hit: sets is2d, while ray, hit and targetCollider keep their defaults.
		/// </summary>
		public TouchData(GameObject target, Collider2D targetCollider2D, TouchPhase phase, Touch touch, Vector2 screenPoint, int touchId, Vector2 worldPoint) {
			this.target = target;
			this.targetCollider2D = targetCollider2D;
			this.phase = phase;
			this.touch = touch;
			this.screenPoint = screenPoint;
			this.touchId = touchId;
			this.worldPoint = worldPoint;
			this.is2d = true;
		}

		/// <summary>
		/// Record with only an id; every other field keeps its default, and ToString checks isEmpty
		/// first.
		/// </summary>
		public TouchData (int touchId) {
			this.touchId = touchId;
			this.isEmpty = true;
		}

		public GameObject Target { get { return target; } }
		public Collider2D TargetCollider2D { get { return targetCollider2D; } }
		public Collider TargetCollider { get { return targetCollider; } }
		public GameObject TransObject { get { return transObject; } }

		/**
		Hack
		Creates a new TouchData object with the transObject member set
		*/
		public TouchData CloneWithTransObject(GameObject transObject) {
			// The original stays unchanged, because only the clone's field is set.
			var clone = Clone() as TouchData;
			clone.transObject = transObject;
			return clone;
		}
		/// <summary>
		/// Phase, points and colliders are copied unchanged from the original; only target and
		/// transObject are replaced.
		/// </summary>
		public TouchData CloneWithTransObject(GameObject transObject, GameObject target) {
			var clone = Clone() as TouchData;
			clone.target = target;
			clone.transObject = transObject;
			return clone;
		}
		public object Clone() {
			// Shallow copy: GameObject and collider references are shared, not duplicated.
			return this.MemberwiseClone();
		}

		public override string ToString () {
			if (isEmpty) {
				return "(TouchData) Empty, touchId: " + touchId;
			}
			// A touchId of 99 is printed as Mouse.
			return "(TouchData) " + (is2d ? "2D" : "3D") + ", touchId: " + (touchId == 99 ? "Mouse" : touchId.ToString()) + ", phase: " + phase + ", point: " + screenPoint;
		}
	}
}
