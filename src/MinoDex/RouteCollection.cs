using System;
using System.Collections.Generic;
using UnityEngine;

namespace MinoDex
{
    /// <summary>
    /// The straight routes a fish group can swim, by path id ("R_1" to "R_8"). Each runs from
    /// outside one edge of the 16 x 9 play area to outside another.
    /// </summary>
    [Serializable]
    public class RouteCollection
    {
        [Serializable]
        public class Path
        {
            public string id;
            public Vector3 start;
            public Vector3 end;

            public Path(string id, Vector3 start, Vector3 end)
            {
                this.id = id;
                this.start = start;
                this.end = end;
            }
        }

        public List<Path> paths = new List<Path>
        {
            new Path("R_1", new Vector3(-12, 2, 0), new Vector3(12, 2, 0)),
            new Path("R_2", new Vector3(-12, 0, 0), new Vector3(12, 0, 0)),
            new Path("R_3", new Vector3(-12, -2, 0), new Vector3(12, -2, 0)),
            new Path("R_4", new Vector3(12, 3, 0), new Vector3(-12, -1, 0)),
            new Path("R_5", new Vector3(12, -3, 0), new Vector3(-12, 1, 0)),
            new Path("R_6", new Vector3(12, 0, 0), new Vector3(-12, 0, 0)),
            new Path("R_7", new Vector3(-6, -8, 0), new Vector3(6, 8, 0)),
            new Path("R_8", new Vector3(6, 8, 0), new Vector3(-6, -8, 0)),
        };

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public Path GetPath(string pathId)
        {
            return paths.Find(p => p.id == pathId);
        }
    }
}
