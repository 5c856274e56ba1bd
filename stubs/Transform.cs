// Stand-in for Unity's Transform. The scripts only turn things in the plane, so a rotation is an
// angle about z; scale is applied before the rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores each pose as a local position, one z angle and a scale relative to the parent, and
    /// composes world values by walking up the parent chain.
    /// </summary>
    public sealed class Transform : Component
    {
        [NonSerialized] private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private float localAngle;
        private Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
        }

        /// <summary>
        /// With worldPositionStays, Unity also adjusts localScale to keep the world scale; here
        /// only the position and the angle are kept.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            float worldAngle = Angle;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                localAngle = worldAngle - (newParent is null ? 0f : newParent.Angle);
            }

            if (wasActive != gameObject.activeInHierarchy)
            {
                Engine.ActivityChanged(gameObject, !wasActive);
            }
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Vector3 position
        {
            get { return parentTransform is null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        private float Angle
        {
            get { return localAngle + (parentTransform is null ? 0f : parentTransform.Angle); }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Euler(0f, 0f, Angle); }
            set { localAngle = value.eulerAngles.z - (parentTransform is null ? 0f : parentTransform.Angle); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform is null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        public Vector3 up
        {
            get { return Turn(Vector3.up, Angle); }
        }

        public Vector3 right
        {
            get { return Turn(Vector3.right, Angle); }
        }

        /// <summary>Moves in self space: along the object's own turned axes.</summary>
        public void Translate(Vector3 translation)
        {
            position += Turn(translation, Angle);
        }

        /// <summary>
        /// Unity rotates about all three axes; this stub adds only eulers.z and drops x and y.
        /// </summary>
        public void Rotate(Vector3 eulers)
        {
            localAngle += eulers.z;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPos + Turn(Vector3.Scale(localScaleValue, point), localAngle);
            return parentTransform is null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform is null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 turned = Turn(inParent - localPos, -localAngle);
            return new Vector3(turned.x / localScaleValue.x, turned.y / localScaleValue.y, turned.z / localScaleValue.z);
        }

        internal static Vector3 Turn(Vector3 v, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            return new Vector3((v.x * cos) - (v.y * sin), (v.x * sin) + (v.y * cos), v.z);
        }

        /// <summary>Turns the object about a world point, as a body does about its centre of mass.</summary>
        internal void TurnAbout(Vector2 pivot, float degrees)
        {
            Vector3 from = position;
            Vector3 offset = Turn(new Vector3(from.x - pivot.x, from.y - pivot.y, 0f), degrees);
            position = new Vector3(pivot.x + offset.x, pivot.y + offset.y, from.z);
            localAngle += degrees;
        }
    }
}
