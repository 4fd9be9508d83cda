using UnityEngine;

namespace Zenroro.SchoolMetaverse.Utility
{
    public static class ColliderIntersector
    {
        /// <summary>
        /// Returns how much of objCollider's axis-aligned bounds lies inside trgCollider's, as 0 to
        /// 100, and 0 when either collider is null.
        /// </summary>
        public static float CalculatePercentage(Collider objCollider, Collider trgCollider)
        {
            if (objCollider != null && trgCollider != null)
            {
                // Calculate the intersection bounds between the two colliders
                Bounds intersectionBounds = CalculateIntersectionBounds(objCollider.bounds, trgCollider.bounds);

                // Calculate the volume of the intersection bounds
                float intersectionVolume = CalculateVolume(intersectionBounds);

                // Calculate the volume of the first collider
                float colliderVolume = CalculateVolume(objCollider.bounds);

                // Calculate the percentage of intersection between the two colliders
                float percentage = (intersectionVolume / colliderVolume) * 100;

                // A zero-volume objCollider, such as a flat box, divides by zero here and yields
                // NaN or infinity.
                return percentage;
            }
            else
            {
                // One or both of the colliders is null, return 0
                return 0;
            }
        }
    
        private static Bounds CalculateIntersectionBounds(Bounds a, Bounds b)
        {
            // Calculate the intersection bounds
            Bounds intersectionBounds;

            // Intersects also counts touching faces, which give a zero-thickness box and so a
            // volume of 0.
            if (a.Intersects(b))
            {
                // Calculate the minimum and maximum points of the intersection bounds
                Vector3 minPoint = Vector3.Max(a.min, b.min);
                // Max of the mins and min of the maxes per axis, e.g. x ranges 0..4 and 2..6
                // overlap on 2..4.
                Vector3 maxPoint = Vector3.Min(a.max, b.max);

                // Calculate the size and center of the intersection bounds
                intersectionBounds = new Bounds();
                intersectionBounds.SetMinMax(minPoint, maxPoint);
            }
            else
            {
                // The two bounds do not intersect, so the intersection bounds is empty
                intersectionBounds = new Bounds();
            }

            // The default Bounds has zero size, so disjoint colliders report 0 percent.
            return intersectionBounds;
        }

        private static float CalculateVolume(Bounds bounds)
        {
            // Calculate the volume of a bounds object
            return bounds.size.x * bounds.size.y * bounds.size.z;
        }
    }
}
