/*
 * Serializable bundle of position, scale, colour, speed and Euler angles. Its operators act on
 * every field at once and return a new instance, so two points blend as a * (1 - t) + b * t:
 * speeds 4 and 8 at t = 0.75 give 4 * 0.25 + 8 * 0.75 = 7. All fields are value types, so the copy
 * constructor yields an independent copy. SmoothMeshPath uses its own nested struct with the same
 * name instead.
 */
using UnityEngine;

namespace Alnolix.Unity.Core
{
    [System.Serializable]
    public class ControlPointData
    {
        public Vector3 position;


        public Vector3 scale;

        public Color color;

        public float speed;

        public Vector3 euler;

        public ControlPointData(Vector3 position, Vector3 scale, Color color, float speed, Vector3 euler)
        {
            this.position = position;
            this.scale = scale;
            this.color = color;
            this.speed = speed;
            this.euler = euler;
        }

        public ControlPointData(Vector3 position, float speed)
        {
            this.position = position;
            this.scale = Vector3.one;
            this.color = Color.white;
            this.speed = speed;
            this.euler = Vector3.zero;
        }

        public ControlPointData(ControlPointData data)
        {
            this.position = data.position;
            this.scale = data.scale;
            this.color = data.color;
            this.speed = data.speed;
            this.euler = data.euler;
        }

        /// <summary>
        /// Leaves position, speed and euler at zero but gives the neutral scale of one and white
        /// colour, as the two-argument constructor does.
        /// </summary>
        public ControlPointData()
        {
            this.scale = Vector3.one;
            this.color = Color.white;
        }

        /// <summary>
        /// Colour is negated too, and Unity's Color arithmetic does not clamp, so components can go
        /// negative; a null operand throws on field access.
        /// </summary>
        public static ControlPointData operator -(ControlPointData data1)
        {
            return new ControlPointData(-data1.position,
                -data1.scale,
                data1.color * -1f,
                -data1.speed,
                -data1.euler);
        }

        public static ControlPointData operator *(ControlPointData data1, float value)
        {
            return new ControlPointData(data1.position * value,
                data1.scale * value,
                data1.color * value,
                data1.speed * value,
                data1.euler * value);
        }


        public static ControlPointData operator *(float value, ControlPointData data1)
        {
            return new ControlPointData(data1.position * value,
                data1.scale * value,
                data1.color * value,
                data1.speed * value,
                data1.euler * value);
        }

        public static ControlPointData operator +(ControlPointData data1, ControlPointData data2)
        {
            return new ControlPointData(data1.position + data2.position,
                data1.scale + data2.scale,
                data1.color + data2.color,
                data1.speed + data2.speed,
                data1.euler + data2.euler);
        }

        public static ControlPointData operator -(ControlPointData data1, ControlPointData data2)
        {
            return new ControlPointData(data1.position - data2.position,
                data1.scale - data2.scale,
                data1.color - data2.color,
                data1.speed - data2.speed,
                data1.euler - data2.euler);
        }
    }
}
