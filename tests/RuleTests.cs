using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests {
    /// <summary>
    /// Builds a fresh TrackerState with the same values on each call, so each case can change its
    /// own copy without touching the baseline.
    /// </summary>
    static TrackerState State() => new TrackerState {
        present = true,
        poseValid = true,
        pose = new OVRPose { position = new Vector3(1, 2, 3), orientation = Quaternion.identity },
        frustum = new OVRTracker.Frustum { fov = new Vector2(100, 70), nearZ = 0.4f, farZ = 2.5f }
    };

    [Fact]
    public void TrackerStateEquality() {
        TrackerState a = State(), b = State();
        // A shift of 0.00005 must still compare equal, but a total shift of 0.00025 must not, so
        // Equals tolerates small position differences.
        b.pose.position.x += 0.00005f;
        Assert.True(a.Equals(b));
        b.pose.position.x += 0.0002f;
        Assert.False(a.Equals(b));
        // Each lambda changes exactly one other field, and every one of them must break equality
        // with the baseline.
        Action<TrackerState>[] changes = {
            s => s.present = false, s => s.poseValid = false, s => s.pose.orientation = Quaternion.Euler(0, 1, 0),
            s => s.frustum.fov.y = 60, s => s.frustum.nearZ = 0.3f, s => s.frustum.farZ = 3
        };
        foreach (Action<TrackerState> change in changes) {
            TrackerState c = State();
            change(c);
            Assert.False(a.Equals(c));
        }
    }

    [Fact]
    public void TrackerManagerRules() {
        Game.Load();
        Game.Run(1, "M");
        Assert.True(CameraManager.flip);
        // With tracker 1 marked absent, three Z presses must leave the bound mode Off.
        Game.Device.present[1] = false;
        Game.Run(10);
        Game.Press("Z", "Z", "Z");
        Assert.Equal(BoundMode.Off, TrackerManager.boundMode);
        Game.Device.present[0] = false;
        Game.Device.present[1] = true;
        Game.Run(10);
        // ChangeCamera acts as a toggle: the first call returns true and enables sensor 1's
        // camera, and the second returns false and disables it.
        Assert.True(TrackerManager.ChangeCamera());
        Assert.True(Game.Sensor(1).sensorCamera.enabled);
        Assert.False(TrackerManager.ChangeCamera());
        Assert.False(Game.Sensor(1).sensorCamera.enabled);
    }

    [Fact]
    public void GUILoggerRules() {
        Game.Load();
        // Entries 00 to 34 are written, and the panel must start at entry 07, so the oldest
        // entries are dropped.
        for (int i = 0; i < 35; i++) MonoBehaviour.print("entry " + i.ToString("00"));
        GUILogger.Log<string>("boom", "at Trace.Line()", LogType.Exception);
        // A message logged while the GUILogger object is inactive must not appear in the panel.
        Game.Obj("GUILogger").SetActive(false);
        GUILogger.Log("dropped");
        Game.Obj("GUILogger").SetActive(true);
        Game.Run(1);
        string panel = GUI.drawn.First(d => d.Contains("entry"));
        Assert.Contains("\nentry 07", panel);
        Assert.DoesNotContain("entry 06", panel);
        // An exception entry shows its type in brackets, then the message, then the stack text on
        // the next line.
        Assert.EndsWith("\n [Exception] : boom\nat Trace.Line()", panel);
        Assert.DoesNotContain("dropped", panel);
    }

    [Fact]
    public void TrackerSpooferRules() {
        Game.Load(spoof: true);
        Game.Run(10);
        Vector3 before = Game.Sensor(2).transform.localPosition;
        // Moving tracker 0 must move sensor 2 onto its spoofed position, more than one unit from
        // where it was.
        Game.Device.poses[0] = new OVRPose { position = new Vector3(0, 1, 0), orientation = Quaternion.Euler(0, 90, 0) };
        Game.Run(10);
        Assert.True(Vector3.Distance(Game.Spoofs[2].position, Game.Sensor(2).transform.localPosition) < 1e-4f);
        Assert.True(Vector3.Distance(before, Game.Sensor(2).transform.localPosition) > 1);
        Assert.True(Vector3.Distance(new Vector3(0, 1, 0), TrackerSpoofer.GetPose(0).position) < 1e-3f);
        // Index 3 must report an invalid pose with a zero position.
        Assert.False(TrackerSpoofer.GetPoseValid(3));
        Assert.Equal(Vector3.zero, TrackerSpoofer.GetPose(3).position);
    }

    [Fact]
    public void CameraMovementRules() {
        Game.Load();
        Game.Obj("ThirdCamera").transform.localEulerAngles = new Vector3(-10, 0, 0);
        Game.Press("C", "C", "C");
        // Unity reports the -10 pitch as 350 in its 0 to 360 range, and three C presses must leave
        // it there.
        Assert.Equal(350, Game.Obj("ThirdCamera").transform.localEulerAngles.x, 2);
        Input.axes["mouse"] = new Vector2(0, 100);
        // A mouse axis of 100 while Mouse1 is held must lower the pitch from 350 to 271, a change
        // of 79 degrees.
        Game.Run(1, "Mouse1");
        Assert.Equal(271, Game.Obj("ThirdCamera").transform.localEulerAngles.x, 2);
        Input.axes.Clear();
        Game.Run(1, "Mouse1", "BackQuote");
        // The extra run lets the BackQuote press take effect before the cursor lock is checked.
        Game.Run(1);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }
}
