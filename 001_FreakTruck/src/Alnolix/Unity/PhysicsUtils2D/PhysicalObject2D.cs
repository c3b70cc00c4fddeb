/*
 * Declares PhysicalObject2D as a Core.BaseObject subclass that adds no members of its own.
 */
namespace Alnolix.Unity.PhysicsUtils2D {
	public class PhysicalObject2D : Core.BaseObject {
	}
}
