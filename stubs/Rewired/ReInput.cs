// Stand-in for Rewired's ReInput, Player and Controller: action state set by the host part or a test (player.SetButton/SetAxis, ReInput.controllers.Connect), read per frame.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired;

public static class ReInput
{
    public static PlayerHelper players { get; private set; } = new PlayerHelper();
    public static ControllerHelper controllers { get; private set; } = new ControllerHelper();

    static ReInput() => EngineHost.Resetting += () => { players = new PlayerHelper(); controllers = new ControllerHelper(); };

    public sealed class PlayerHelper
    {
        readonly List<Player> list = new List<Player>();
        public IList<Player> Players => list;
        /// <summary>
        /// An unknown name adds a new player here, with ids counted from 0 in order of first
        /// request; Rewired returns null for a name its configuration lacks.
        /// </summary>
        public Player GetPlayer(string name)
        {
            foreach (var p in list) if (p.name == name) return p;
            var np = new Player(list.Count, name);
            list.Add(np);
            return np;
        }
    }

    public sealed class ControllerHelper
    {
        public List<Controller> Controllers { get; } = new List<Controller>();
        public Controller Connect(string name) { var c = new Controller(name); Controllers.Add(c); return c; }
        public void Disconnect(Controller c) => Controllers.Remove(c);
    }
}

public class Controller
{
    public string name { get; }
    public Controller(string name) => this.name = name;
}

public class Player
{
    public int id { get; }
    public string name { get; }
    public ControllerHelper controllers { get; }
    readonly Dictionary<string, float> raw = new Dictionary<string, float>();
    Dictionary<string, float> cur = new Dictionary<string, float>(), prev = new Dictionary<string, float>();
    int frame = -1;
    readonly float[] motorLevel = new float[2], motorEnd = new float[2];

    internal Player(int id, string name) { this.id = id; this.name = name; controllers = new ControllerHelper(); }

    public sealed class ControllerHelper
    {
        /// <summary>
        /// Every connected controller is listed for every player here; in Rewired this holds only
        /// the controllers assigned to that player.
        /// </summary>
        public IList<Controller> Controllers => ReInput.controllers.Controllers;
    }

    // Host side: the raw state of an action, seen by the game from the next frame it reads.
    public void SetButton(string action, bool down) => raw[action] = down ? 1f : 0f;
    public void SetAxis(string action, float value) => raw[action] = value;

    void Sample()
    {
        if (frame == Time.frameCount) return;
        frame = Time.frameCount;
        prev = cur;
        cur = new Dictionary<string, float>(raw);
    }
    float Cur(string a) { Sample(); return cur.TryGetValue(a, out var v) ? v : 0f; }
    float Prev(string a) { Sample(); return prev.TryGetValue(a, out var v) ? v : 0f; }

    public bool GetButton(string action) => Cur(action) != 0f;
    public bool GetButtonDown(string action) => Cur(action) != 0f && Prev(action) == 0f;
    public bool GetButtonUp(string action) => Cur(action) == 0f && Prev(action) != 0f;
    public float GetAxis(string action) => Cur(action);
    public float GetAxisPrev(string action) => Prev(action);
    public float GetAxisDelta(string action) => Cur(action) - Prev(action);

    // duration 0 keeps the motor running until changed.
    public void SetVibration(int motorIndex, float motorLevel, float duration, bool stopOtherMotors)
    {
        if (motorIndex < 0 || motorIndex >= this.motorLevel.Length) return;
        if (stopOtherMotors) for (int i = 0; i < this.motorLevel.Length; i++) this.motorLevel[i] = 0f;
        this.motorLevel[motorIndex] = Mathf.Clamp01(motorLevel);
        motorEnd[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
    }
    public float GetVibration(int motorIndex) => Time.unscaledTime < motorEnd[motorIndex] ? motorLevel[motorIndex] : 0f;
}
