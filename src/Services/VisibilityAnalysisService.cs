using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TelraVik.Services
{
    /// <summary>
    /// Decides which objects a detail's viewport shows, for placing page-space tags
    /// </summary>
    public static class VisibilityAnalysisService
    {
        /// <summary>
        /// An object counts as visible when its centroid lies inside the viewport's view and the
        /// first of the given objects struck by the ray from the camera towards that centroid is
        /// the object itself. A parallel view looks along the camera direction from every point,
        /// so there the ray starts on the camera's plane straight back from the centroid. Only the
        /// given objects are tested as blockers.
        /// </summary>
        /// <returns>Visibility by object id, one entry per object</returns>
        public static Dictionary<Guid, bool> PerformOptimizedVisibilityAnalysis(RhinoDoc doc, List<RhinoObject> objects,
            RhinoViewport detailViewport)
        {
            var results = new Dictionary<Guid, bool>();
            var bounds = detailViewport.Bounds;
            var camera = detailViewport.CameraLocation;
            var direction = detailViewport.CameraDirection;
            direction.Unitize();

            foreach (var obj in objects)
            {
                var centroid = GeometryHelper.GetVolumetricCentroid(obj);
                if (!centroid.IsValid)
                {
                    results[obj.Id] = false;
                    continue;
                }

                var client = detailViewport.WorldToClient(centroid);
                if (client.X < bounds.Left || client.X > bounds.Right || client.Y < bounds.Top || client.Y > bounds.Bottom)
                {
                    results[obj.Id] = false;
                    continue;
                }

                // The object's own first hit stands in for its distance; one that the ray does not
                // strike, such as a curve, is placed at its centroid.
                var start = detailViewport.IsParallelProjection
                    ? centroid - direction * Vector3d.Multiply(centroid - camera, direction)
                    : camera;
                var ray = new Ray3d(start, centroid - start);
                double ownDistance = FirstHitDistance(ray, obj, doc) ?? start.DistanceTo(centroid);
                bool visible = true;
                foreach (var other in objects)
                {
                    if (other.Id == obj.Id) continue;
                    var hit = FirstHitDistance(ray, other, doc);
                    if (hit.HasValue && hit.Value < ownDistance - doc.ModelAbsoluteTolerance)
                    {
                        visible = false;
                        break;
                    }
                }
                results[obj.Id] = visible;
            }

            return results;
        }

        /// <summary>
        /// Distance from the ray's start to the nearest point where it strikes the object, or null
        /// </summary>
        private static double? FirstHitDistance(Ray3d ray, RhinoObject obj, RhinoDoc doc)
        {
            double? nearest = null;
            foreach (var point in RayIntersectionService.GetRayGeometryIntersections(ray, obj.Geometry, doc))
            {
                double distance = ray.Position.DistanceTo(point);
                if (!nearest.HasValue || distance < nearest.Value)
                {
                    nearest = distance;
                }
            }
            return nearest;
        }
    }
}
