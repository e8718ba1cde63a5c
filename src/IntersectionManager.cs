/*
 * Shows the region seen by more than one tracking sensor. When the static dirty flag is set and
 * the overlay renderer is enabled, the closed frustum meshes of each pair of present sensors are
 * intersected with CSG. The results are combined into the overlay mesh. The tracked camera's
 * position goes to the overlay material every frame, and Tracked recolors it.
 */
using UnityEngine;
using Parabox.CSG;
using System.Collections.Generic;

public class IntersectionManager : MonoBehaviour {

    public static IntersectionManager Instance = null;

    public GameObject intersection;

    public GameObject trackedCamera;

    public static Renderer renderer;
    /// <summary>
    /// Set by other code to ask for a rebuild. It is cleared as the rebuild starts, so each request
    /// runs once, and only while the renderer is enabled.
    /// </summary>
    public static bool dirty;

    public Color colorTracked, colorNotTracked;

    /// <summary>
    /// Write-only, and it needs Awake to have run, since it goes through Instance.
    /// </summary>
    public static bool Tracked {
        set {
            Instance.material.SetColor("_Color", value ? Instance.colorTracked : Instance.colorNotTracked);
        }
    }

    MeshFilter meshFilter;
    Material material;

    void Awake() {

        Instance = this;

        meshFilter = intersection.GetComponent<MeshFilter>();
        renderer = intersection.GetComponent<Renderer>();

        material = renderer.material;
    }

    void Update() {
        if (renderer.enabled) {
            material.SetVector("_CameraPos", trackedCamera.transform.position);
            if (dirty) {
                UpdateIntersection();
            }
        }
    }

    GameObject[] GetActiveTrackers() {

        int trackerCount = OVRManager.tracker.count;

        GameObject[] active = new GameObject[trackerCount];

        // The array is sized by sensor count. Absent sensors leave null slots, which the pair loop
        // skips, so Length counts sensors rather than present ones.
        for (int i = 0; i < trackerCount; ++i)
            if (OVRManager.tracker.GetPresent(i))
                active[i] = TrackerManager.Instance.trackers[i].frustumClosed;

        return active;
    }

    void UpdateIntersection() {

        dirty = false;

        // Cleared first so that fewer than two trackers, or no overlap, shows nothing; the previous
        // overlap mesh is freed.
        if (meshFilter.sharedMesh != null)
            Destroy(meshFilter.sharedMesh);
        meshFilter.sharedMesh = null;

        GameObject[] active = GetActiveTrackers();

        if (active.Length < 2)
            return;

        List<GameObject> pairs = new List<GameObject>();

        // intersect every pair of tracker frustums
        for (int i = 0; i < active.Length; i++)
            for (int j = 0; j < active.Length; j++)
                if (j > i && active[i] != null && active[j] != null) {
                    Mesh mesh = CSG.Intersect(active[i], active[j]);
                    if (mesh != null) {
                        GameObject result = new GameObject();
                        result.AddComponent<MeshFilter>().sharedMesh = mesh;
                        pairs.Add(result);
                    }
                }


        //  if there are no intersections, exit early
        if (pairs.Count == 0) {
            return;
        } else if (pairs.Count == 1) {
            // A single overlap is shown directly, so the cleanup below keeps its mesh.
            meshFilter.sharedMesh = pairs[0].GetComponent<MeshFilter>().sharedMesh;
        } else if (pairs.Count > 1) {
            meshFilter.sharedMesh = CSG.Union(pairs.ToArray());
        }

        //  clean up the left over CSG procedural meshes, but for the one kept as the overlap
        foreach (GameObject g in pairs) {
            // Compared with the mesh now shown, so that in the one-pair case it is not freed. The
            // temporary objects are destroyed either way.
            if (g.GetComponent<MeshFilter>().sharedMesh != meshFilter.sharedMesh)
                DestroyImmediate(g.GetComponent<MeshFilter>().sharedMesh);
            DestroyImmediate(g);
        }
    }
}
