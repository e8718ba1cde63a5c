// The scene stand-in: builds the objects and fields that the game's Unity scenes hold (scenes are not
// written here), with blank art, then loads them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes {
    // beforeAwake runs once the objects exist and before their Awake.
    public static void Load(string name, Action beforeAwake = null) {
        // Any name other than "TestIntersect", unknown ones included, builds the main scene. Unity
        // instead reports an error for a scene that is not in the build and loads nothing.
        Engine.Load(name == "TestIntersect" ? BuildTestIntersect : BuildMain, beforeAwake);
    }

    static void BuildMain() {
        GameObject rig = new GameObject("OVRCameraRig");
        rig.transform.position = new Vector3(0, 1.25f, -0.5f);
        OVRManager manager = rig.AddComponent<OVRManager>();
        manager.trackingOriginType = OVRManager.TrackingOrigin.FloorLevel;
        GameObject space = Child("TrackingSpace", rig);
        GameObject eye = Child("CenterEyeAnchor", space);
        manager.centerEyeAnchor = eye.transform;
        eye.AddComponent<Camera>();
        eye.AddComponent<CameraFade>();
        Child("rift_cv1", eye);

        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        game.cameraRig = rig.transform;
        game.chair = new GameObject("chair");
        game.thirdCamera = new GameObject("ThirdCamera");
        game.thirdCamera.transform.position = new Vector3(0, 1.5f, -2);
        game.thirdCamera.AddComponent<Camera>().depth = 2;
        game.thirdCamera.AddComponent<CameraMovement>();
        game.thirdCamera.SetActive(false);

        TrackerManager trackers = Child("TrackerManager", space).AddComponent<TrackerManager>();
        trackers.boundColorGood = new Color(0, 1, 0, 1);
        trackers.boundColorBad = new Color(1, 0, 0, 1);
        trackers.lineColor = new Color(1, 1, 1, 1);
        trackers.lineCenterStartColor = new Color(0, 1, 1, 1);
        trackers.lineCenterEndColor = new Color(0, 1, 1, 0);
        trackers.gridColor = new Color(0, 0.5f, 1, 1);
        trackers.gridColorFaded = new Color(0, 0.5f, 1, 0.25f);
        Mesh pyramid = Convex(new[] { new Vector3(0, 0, 0), new Vector3(-1, -1, 1), new Vector3(1, -1, 1), new Vector3(1, 1, 1), new Vector3(-1, 1, 1) },
            new[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 1, 1, 2, 3, 1, 3, 4 });
        trackers.trackers = new Tracker[4];
        for (int i = 0; i < 4; i++) {
            Tracker tracker = trackers.trackers[i] = Child("Sensor" + i, trackers.gameObject).AddComponent<Tracker>();
            tracker.id = i;
            tracker.frustum = Child("Frustum", tracker.gameObject);
            tracker.frustum.AddComponent<MeshFilter>().sharedMesh = pyramid;
            Renderer cone = tracker.frustum.AddComponent<MeshRenderer>();
            cone.material = Blank();
            cone.enabled = tracker.frustum.AddComponent<LineRenderer>().enabled = false;
            tracker.frustum.AddComponent<OVRViewCone>();
            tracker.frustumClosed = Child("FrustumClosed", tracker.frustum);
            tracker.frustumClosed.AddComponent<MeshFilter>().sharedMesh = pyramid;
            tracker.frontLine = Child("FrontLine", tracker.gameObject);
            tracker.frontLine.AddComponent<LineRenderer>().enabled = false;
            tracker.sensorCamera = Child("SensorCamera", tracker.gameObject).AddComponent<Camera>();
            tracker.sensorCamera.enabled = false;
            tracker.sensorCamera.gameObject.AddComponent<CameraManager>();
            tracker.cameraTint = Child("CameraTint", tracker.sensorCamera.gameObject);
            tracker.cameraTintRenderer = tracker.cameraTint.AddComponent<MeshRenderer>();
            tracker.cameraBorder = Child("CameraBorder", tracker.sensorCamera.gameObject).AddComponent<LineRenderer>();
        }

        IntersectionManager intersections = new GameObject("IntersectionManager").AddComponent<IntersectionManager>();
        intersections.intersection = new GameObject("Intersection");
        intersections.intersection.AddComponent<MeshFilter>();
        intersections.intersection.AddComponent<MeshRenderer>().material = Blank();
        intersections.intersection.GetComponent<Renderer>().enabled = false;
        intersections.trackedCamera = eye;
        intersections.colorTracked = new Color(0, 1, 0, 0.5f);
        intersections.colorNotTracked = new Color(1, 0, 0, 0.5f);

        new GameObject("GUIManager").AddComponent<GUIManager>();
        GameObject canvasHMD = new GameObject("CanvasHMD");
        canvasHMD.AddComponent<Canvas>();
        canvasHMD.AddComponent<CanvasFollower>().target = eye.transform;
        new GameObject("CanvasScreen").AddComponent<Canvas>().enabled = false;
        new GameObject("GUILogger").AddComponent<GUILogger>();

        // Spoof1 to Spoof3 sit where the other three corners are, seen from sensor 0.
        GameObject spoof = new GameObject("Spoof0");
        Vector3[] offsets = { new Vector3(-1.414f, 0, 1.414f), new Vector3(0, 0, 2.828f), new Vector3(1.414f, 0, 1.414f) };
        for (int i = 1; i < 4; i++) {
            Transform t = Child("Spoof" + i, spoof).transform;
            t.localPosition = offsets[i - 1];
            t.localRotation = Quaternion.Euler(0, 90 * i, 0);
        }

        GameObject message = new GameObject("GUIMessage");
        message.AddComponent<Text>();
        message.AddComponent<MessageFader>();
        Engine.scene.Remove(message);
        Resources.assets["UI/GUIMessage"] = message;
    }

    static void BuildTestIntersect() {
        Vector3[] corners = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)).ToArray();
        int[] quads = { 0, 1, 3, 2, 4, 5, 7, 6, 0, 1, 5, 4, 2, 3, 7, 6, 0, 2, 6, 4, 1, 3, 7, 5 };
        List<int> triangles = new List<int>();
        for (int q = 0; q < quads.Length; q += 4) triangles.AddRange(new[] { quads[q], quads[q + 1], quads[q + 2], quads[q], quads[q + 2], quads[q + 3] });
        Mesh cube = Convex(corners, triangles.ToArray());

        Vector3[] places = { new Vector3(0, 0, 0), new Vector3(0.5f, 0.2f, 0.1f), new Vector3(0.2f, 0.5f, -0.15f) };
        GameObject[] cubes = new GameObject[places.Length];
        for (int i = 0; i < cubes.Length; i++) {
            cubes[i] = new GameObject("Cube" + i);
            cubes[i].transform.position = places[i];
            cubes[i].AddComponent<MeshFilter>().sharedMesh = cube;
            cubes[i].AddComponent<MeshRenderer>().material = Blank();
        }
        TestIntersect test = new GameObject("TestIntersect").AddComponent<TestIntersect>();
        test.objects = cubes;
        test.material = Blank();
    }

    static GameObject Child(string name, GameObject parent) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static Material Blank() => new Material(Shader.Find("Standard"));

    // Turns each triangle of a convex mesh to face outwards.
    static Mesh Convex(Vector3[] vertices, int[] triangles) {
        Vector3 centre = vertices.Aggregate((a, b) => a + b) * (1f / vertices.Length);
        for (int t = 0; t < triangles.Length; t += 3) {
            Vector3 a = vertices[triangles[t]], b = vertices[triangles[t + 1]], c = vertices[triangles[t + 2]];
            if (Vector3.Dot(Vector3.Cross(b - a, c - a), a - centre) < 0) (triangles[t + 1], triangles[t + 2]) = (triangles[t + 2], triangles[t + 1]);
        }
        return new Mesh { vertices = vertices, triangles = triangles };
    }
}
