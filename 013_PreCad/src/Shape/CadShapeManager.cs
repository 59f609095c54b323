using System;
using System.Collections.Generic;

namespace PreCad.Shape
{
    /// <summary>
    /// Maps the serialization tag of a shape (its ShortName, or its Name as older files wrote it)
    /// to a factory for a new empty shape of that kind.
    /// </summary>
    public static class CadShapeManager
    {
        private static readonly Dictionary<string, Func<CadShape>> mFactories = CreateFactories();

        private static Dictionary<string, Func<CadShape>> CreateFactories()
        {
            var map = new Dictionary<string, Func<CadShape>>();
            Func<CadShape>[] factories =
            {
                () => new LineShape(),
                () => new CircleShape(),
                () => new ArcShape(),
                () => new PolylineShape(),
                () => new BezierShape(),
                () => new SplineShape(),
                () => new PathShape(),
                () => new TextShape(),
                () => new MarkerShape(),
                () => new GroupShape(),
                () => new ImageShape(),
                () => new BalloonShape(),
                () => new LeaderShape(),
                () => new DimensionShape(),
                () => new RadiusShape(),
                () => new DiameterShape(),
                () => new AngleShape(),
                () => new ArcDimensionShape(),
            };
            foreach (var f in factories)
            {
                var sample = f();
                // The short name is what Write puts out; the long name is accepted as well.
                map[sample.ShortName] = f;
                map.TryAdd(sample.Name, f);
            }
            return map;
        }

        /// <summary>
        /// A new shape for the tag, or null when no shape uses that tag.
        /// </summary>
        public static CadShape? CreateShape(string tag)
        {
            return mFactories.TryGetValue(tag, out var f) ? f() : null;
        }
    }
}
