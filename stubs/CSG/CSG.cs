// Stand-in for the Parabox CSG library (no registry serves it here): solid intersection and union of
// the objects' meshes in world space, by BSP trees of polygons.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using V = System.Numerics.Vector3;

namespace Parabox.CSG {
    public static class CSG {
        // Null when the two don't overlap.
        public static Mesh Intersect(GameObject a, GameObject b) {
            Node na = new Node(Polygons(a)), nb = new Node(Polygons(b));
            na.Invert();
            nb.ClipTo(na);
            nb.Invert();
            na.ClipTo(nb);
            nb.ClipTo(na);
            na.Build(nb.All());
            na.Invert();
            return ToMesh(na.All());
        }

        // Unites the meshes of the objects that have one.
        public static Mesh Union(GameObject[] objects) {
            Node union = null;
            foreach (GameObject o in objects) {
                MeshFilter filter = o.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) continue;
                Node n = new Node(Polygons(o));
                if (union != null) {
                    union.ClipTo(n);
                    n.ClipTo(union);
                    n.Invert();
                    n.ClipTo(union);
                    n.Invert();
                    union.Build(n.All());
                } else {
                    union = n;
                }
            }
            return union == null ? null : ToMesh(union.All());
        }

        static List<Polygon> Polygons(GameObject o) {
            Mesh mesh = o.GetComponent<MeshFilter>().sharedMesh;
            Matrix4x4 toWorld = o.transform.localToWorldMatrix;
            List<Polygon> polygons = new List<Polygon>();
            for (int t = 0; t < mesh.triangles.Length; t += 3) {
                List<V> v = Enumerable.Range(t, 3).Select(i => (V)toWorld.MultiplyPoint(mesh.vertices[mesh.triangles[i]])).ToList();
                // A sliver has no area and no reliable plane.
                if (V.Cross(v[1] - v[0], v[2] - v[0]).Length() > 1e-6f) polygons.Add(new Polygon(v));
            }
            return polygons;
        }

        static Mesh ToMesh(List<Polygon> polygons) {
            if (polygons.Count == 0) return null;
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (Polygon p in polygons) {
                for (int i = 1; i + 1 < p.vertices.Count; i++) triangles.AddRange(new[] { vertices.Count, vertices.Count + i, vertices.Count + i + 1 });
                vertices.AddRange(p.vertices.Select(v => (Vector3)v));
            }
            // The mesh holds positions and triangles only, whereas the Parabox library also
            // carries each vertex's normal, UV and colour into its result.
            return new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        }

        // A convex polygon on its plane: points p with Dot(normal, p) == w, the normal facing out.
        class Polygon {
            public List<V> vertices;
            public V normal;
            public float w;

            public Polygon(List<V> vertices) {
                this.vertices = vertices;
                normal = V.Normalize(V.Cross(vertices[1] - vertices[0], vertices[2] - vertices[0]));
                w = V.Dot(normal, vertices[0]);
            }

            public Polygon(List<V> vertices, V normal, float w) {
                this.vertices = vertices;
                this.normal = normal;
                this.w = w;
            }

            public void Flip() {
                vertices.Reverse();
                normal = -normal;
                w = -w;
            }
        }

        class Node {
            const float Epsilon = 1e-5f;
            const int Coplanar = 0, Front = 1, Back = 2, Spanning = 3;
            Polygon plane;
            Node front, back;
            List<Polygon> polygons = new List<Polygon>();

            public Node(List<Polygon> list) { Build(list); }

            public void Invert() {
                foreach (Polygon p in polygons) p.Flip();
                plane?.Flip();
                front?.Invert();
                back?.Invert();
                (front, back) = (back, front);
            }

            // Removes the parts of the list that lie inside this node's solid.
            List<Polygon> Clip(List<Polygon> list) {
                if (plane == null) return new List<Polygon>(list);
                List<Polygon> f = new List<Polygon>(), b = new List<Polygon>();
                foreach (Polygon p in list) Split(p, f, b, f, b);
                f = front != null ? front.Clip(f) : f;
                b = back != null ? back.Clip(b) : new List<Polygon>();
                f.AddRange(b);
                return f;
            }

            public void ClipTo(Node n) {
                polygons = n.Clip(polygons);
                front?.ClipTo(n);
                back?.ClipTo(n);
            }

            public List<Polygon> All() {
                List<Polygon> list = new List<Polygon>(polygons);
                if (front != null) list.AddRange(front.All());
                if (back != null) list.AddRange(back.All());
                return list;
            }

            public void Build(List<Polygon> list) {
                if (list.Count == 0) return;
                int first = 0;
                if (plane == null) {
                    plane = new Polygon(new List<V>(), list[0].normal, list[0].w);
                    polygons.Add(list[first++]);
                }
                List<Polygon> f = new List<Polygon>(), b = new List<Polygon>();
                foreach (Polygon p in list.Skip(first)) Split(p, polygons, polygons, f, b);
                if (f.Count > 0) {
                    if (front == null) front = new Node(f); else front.Build(f);
                }
                if (b.Count > 0) {
                    if (back == null) back = new Node(b); else back.Build(b);
                }
            }

            // Sorts the polygon by this node's plane, cutting it in two where it spans the plane.
            void Split(Polygon p, List<Polygon> coplanarFront, List<Polygon> coplanarBack, List<Polygon> f, List<Polygon> b) {
                int[] types = p.vertices.Select(v => V.Dot(plane.normal, v) - plane.w).Select(t => t < -Epsilon ? Back : t > Epsilon ? Front : Coplanar).ToArray();
                int type = types.Aggregate(0, (x, y) => x | y);
                if (type == Coplanar) (V.Dot(plane.normal, p.normal) > 0 ? coplanarFront : coplanarBack).Add(p);
                else if (type == Front) f.Add(p);
                else if (type == Back) b.Add(p);
                else {
                    List<V> fv = new List<V>(), bv = new List<V>();
                    for (int i = 0; i < p.vertices.Count; i++) {
                        int j = (i + 1) % p.vertices.Count;
                        V vi = p.vertices[i], vj = p.vertices[j];
                        if (types[i] != Back) fv.Add(vi);
                        if (types[i] != Front) bv.Add(vi);
                        if ((types[i] | types[j]) == Spanning) {
                            V v = V.Lerp(vi, vj, (plane.w - V.Dot(plane.normal, vi)) / V.Dot(plane.normal, vj - vi));
                            fv.Add(v);
                            bv.Add(v);
                        }
                    }
                    if (fv.Count >= 3) f.Add(new Polygon(fv, p.normal, p.w));
                    if (bv.Count >= 3) b.Add(new Polygon(bv, p.normal, p.w));
                }
            }
        }
    }
}
