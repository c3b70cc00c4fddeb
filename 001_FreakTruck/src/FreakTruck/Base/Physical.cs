/*
 * Describes game objects for collisions with a flag set of object kinds and named groupings, the
 * car parts that GetCollisionElement can report, and a flag set of gameplay tags. IPhysical ties
 * these together with combo tag lists and collision callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FastShadowReceiver;
namespace FreakTruck.Base
{
    [Flags]
    public enum PhysicalObjectType : int
    {
        /// <summary>
        /// Flags start at bit 1, so bit 0 is unused and the values run 2, 4, 8 and so on up to 512.
        /// </summary>
        Player = 1 << 1,
        Vehicle = 1 << 2,
        Building = 1 << 3,
        Road = 1 << 4,
        StreetLight = 1 << 5,
        BonusBox = 1 << 6,
        Human = 1 << 7,
        VehiclePart = 1 << 8,
        SmallObject = 1 << 9,

        /// <summary>
        /// Each group is a union of the flags above, so membership is tested with a bitwise AND;
        /// for example, Human 128 AND Lightweight is nonzero.
        /// </summary>
        NotAmbient = Vehicle | Human | SmallObject,
        Ambient = Building | Road | StreetLight,
        WithPlayer = Vehicle | StreetLight | BonusBox | Human | VehiclePart | SmallObject,
        WithHumans = Vehicle | VehiclePart,
        Lightweight = Human | VehiclePart | SmallObject,
    }

    public enum TypeElement
    {
        Body,
        DoorLeft,
        DoorRight,
        BumperFront,
        BumperRear
    }

    [Flags]
    public enum GameTag
    {
        /// <summary>
        /// Unlike the other flag enums, tags start at bit 0, and None stands for the empty set.
        /// </summary>
        None = 0,
        Human = 1 << 0,
        Man = 1 << 1,
        Woman = 1 << 2,
        Fat = 1 << 3,
        OldMan = 1 << 4,
        OldWoman = 1 << 5,
        Bum = 1 << 6,
        Remonstrant = 1 << 7,

        Velo = 1 << 8,
        Carriage = 1 << 9,
        Vehicle = 1 << 10,
        LightCar = 1 << 11,
        HeavyCar = 1 << 12,
        Moto = 1 << 13,
        Bus = 1 << 14,
        Truck = 1 << 15,
        Cart = 1 << 16,

        Hard = 1 << 17,
        Government = 1 << 18,
        Gold = 1 << 19,

        Obstacle = 1 << 20,
        TrashCan = 1 << 21,
        StreetLight = 1 << 22,
        RoadSign = 1 << 23,
        Tree = 1 << 24,
        PhoneBooth = 1 << 25,
        Banner = 1 << 26,

        Car = 1 << 27,
        /// <summary>
        /// GovernmentCar is Vehicle 1024 plus Government 262144, giving 263168; Car is a separate
        /// bit and is not part of either combination.
        /// </summary>
        GovernmentCar = Vehicle | Government,
        GoldCar = Vehicle | Gold,
    }

    public interface IPhysical
    {
        PhysicalObjectType ObjectType { get; }
        float ScoreBonus { get; }
        bool ComboEnabled { get; }
        GameTag GameTags { get; }

        List<string> GameTagStrings { get; }
        List<string> InternalCombo { get; set; }
        List<string> ExternalCombo { get; set; }

        bool CheckCombo(IPhysical otherObject);
        void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject);
        TypeElement GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal);
        bool CollidersEnabled { get; }
        void DisableColliders();
        void EnableColliders();
    }
}
