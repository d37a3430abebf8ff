// Stand-in for MelonLoader's loader and the game's main loop, with the player's hands and eyes:
// it creates the mod as MelonLoader would, runs frames (mod updates, MonoBehaviours, coroutines,
// end-of-frame destroys) and carries out one typed command at a time, printing what it sees.
using System.Globalization;
using System.Reflection;
using System.Text;
using CryptoMod;
using Il2CppScheduleOne;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Messaging;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game
{
    public class GameHost
    {
        public const float FrameTime = 1f / 30f;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public Core Mod { get; private set; }
        readonly TextWriter o;
        GameObject pressed;
        int notesShown;

        public GameHost(TextWriter output = null) { o = output ?? Console.Out; }

        // MelonLoader's part: the mod is created, named, given its logger and Harmony, initialised.
        public void Start()
        {
            World.BuildMenu();
            Mod = new Core();
            Mod.Setup("CryptoTrader");
            Mod.OnInitializeMelon();
            Frame();
        }

        public void Frame(float dt = FrameTime)
        {
            Time.Advance(dt);
            Mod.OnUpdate();
            // The mod's OnLateUpdate runs here before the MonoBehaviours' updates. In Unity, by
            // contrast, every Update finishes before any LateUpdate, so this harness lets the
            // mod's late step see behaviour state from the previous frame.
            Mod.OnLateUpdate();
            MonoBehaviour.RunUpdates();
            MelonCoroutines.Step();
            Object.FlushDestroyed();
            Input.EndFrame();
        }

        public void Wait(float seconds)
        {
            // Long waits run in coarser frames so game hours pass quickly; the clock is the same.
            float dt = seconds > 120 ? 0.5f : FrameTime;
            for (float t = 0; t < seconds - 1e-4f; t += dt) Frame(Mathf.Min(dt, seconds - t));
        }

        void Say(string s) => o.WriteLine(s);

        public void Load(string dir)
        {
            World.BuildScene();
            notesShown = 0;     // the new scene's HUD starts with no notifications sent
            LoadManager.Instance.LoadSave(dir);
            Frame();
            World.AfterFirstFrame();
            Frame();
        }

        // One command line; errors print one line and the loop goes on.
        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try { Do(cmd.ToLowerInvariant(), arg); }
            catch (Exception e) { Say("error: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException.Message : e.Message)); }
        }

        void Do(string cmd, string arg)
        {
            switch (cmd)
            {
                case "load": Load(arg); break;
                case "leave": LoadManager.Instance.ExitToMenu(); UnityEngine.SceneManagement.SceneManager.LoadScene("Menu"); Frame(); break;
                case "save": SaveManager.Instance.Save(); Frame(); break;
                case "wait": Wait(Num(arg)); break;
                case "phone": Phone.Instance.SetIsOpen(!Phone.Instance.IsOpen); Frame(); break;
                case "screen": Screen(); break;
                case "click": Click(Find(arg)); break;
                case "hover": { var g = Find(arg); Aim(g); UiInput.Enter(g); Frame(); break; }
                case "unhover": { var g = Find(arg); UiInput.Exit(g); Frame(); break; }
                case "press": { pressed = Find(arg); Aim(pressed); Input.Press(KeyCode.Mouse0); UiInput.Down(pressed); Frame(); Input.SetHeld(KeyCode.Mouse0, true); break; }
                case "release":
                    Input.SetHeld(KeyCode.Mouse0, false);
                    if (pressed != null) { UiInput.Up(pressed); pressed = null; }
                    Frame(); break;
                case "type": { int s = arg.IndexOf(' '); var g = Find(s < 0 ? arg : arg.Substring(0, s)); UiInput.Type(g, s < 0 ? "" : arg.Substring(s + 1)); Frame(); break; }
                case "key": Input.Press(ParseKey(arg)); Frame(); break;
                case "look": Look(arg); break;
                case "lmb": Input.Press(KeyCode.Mouse0); Frame(); break;
                case "rmb": Input.Press(KeyCode.Mouse1); Frame(); break;
                case "wheel": Input.SetScroll(Num(arg)); Frame(); break;
                case "interact": Input.Press(KeyCode.E); Frame(); break;
                case "go": Go(arg); break;
                case "equip": Equip(arg); break;
                case "msgs": Msgs(); break;
                case "reply": Reply(arg); break;
                case "status": Status(); break;
                case "set": Set(arg); break;
                case "api": Api(arg); break;
                default: Say("error: unknown command '" + cmd + "'"); break;
            }
        }

        static float Num(string s)
        {
            if (!float.TryParse(s, NumberStyles.Float, Inv, out float f)) throw new FormatException("not a number: '" + s + "'");
            return f;
        }

        static KeyCode ParseKey(string s)
        {
            if (s.Length == 1 && char.IsDigit(s[0])) s = "Alpha" + s;
            if (!Enum.TryParse(s, true, out KeyCode k)) throw new FormatException("unknown key '" + s + "'");
            return k;
        }

        // ------------------------------------------------------------ finding objects

        public static string PathOf(Transform t)
        {
            var sb = new StringBuilder(t.name);
            for (var p = t.parent; p != null; p = p.parent) sb.Insert(0, p.name + "/");
            return sb.ToString();
        }

        // A full path, or its unique end; active objects only. "PATH#N" picks the Nth object (in
        // the order `screen` lists them) where several share that path.
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("no path given");
            int h = path.LastIndexOf('#'), nth = 0;
            if (h > 0 && int.TryParse(path.Substring(h + 1), out nth)) path = path.Substring(0, h);
            var hits = new List<GameObject>();
            foreach (var g in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                // A hit's path ends with both its name and `path`, so one of those ends the other.
                if (!g.activeInHierarchy || !path.EndsWith(g.name) && !g.name.EndsWith(path)) continue;
                string p = PathOf(g.transform);
                if (p == path && nth == 0) return g;
                if (p == path || p.EndsWith("/" + path)) hits.Add(g);
            }
            if (nth > 0) return nth <= hits.Count ? hits[nth - 1] : throw new ArgumentException("no object #" + nth + " at '" + path + "'");
            if (hits.Count == 1) return hits[0];
            if (hits.Count == 0) throw new ArgumentException("no active object at '" + path + "'");
            throw new ArgumentException(hits.Count + " objects end with '" + path + "': " + string.Join(", ", hits.Take(4).Select(h => PathOf(h.transform))));
        }

        // The mouse goes to the object's centre on screen.
        static void Aim(GameObject g)
        {
            var rt = g.transform as RectTransform;
            Rect r = rt != null ? rt.rect : default;
            Vector3 w = rt != null ? rt.TransformPoint(new Vector3((r.xMin + r.xMax) / 2f, (r.yMin + r.yMax) / 2f, 0f)) : Centre(g);
            var canvas = g.GetComponentInParent<Canvas>();
            Vector3 s = w;
            if (rt == null || (canvas != null && canvas.renderMode == RenderMode.WorldSpace))
            {
                Camera cam = canvas != null && canvas.worldCamera != null ? canvas.worldCamera
                    : Camera.allCameras.FirstOrDefault(c => c.cullingMask != -1 && (c.cullingMask & (1 << g.layer)) != 0) ?? Camera.main;
                if (cam != null) s = cam.WorldToScreenPoint(w);
            }
            Input.mousePosition = new Vector3(s.x, s.y, 0);
        }

        // A world object's centre: the middle of its shown meshes, else its position.
        static Vector3 Centre(GameObject g)
        {
            var rs = g.GetComponentsInChildren<Renderer>().Where(r => r.enabled).ToArray();
            if (rs.Length == 0) return g.transform.position;
            var b = rs[0].bounds;
            foreach (var r in rs) b.Encapsulate(r.bounds);
            return b.center;
        }

        void Click(GameObject g)
        {
            Aim(g);
            Input.Press(KeyCode.Mouse0);
            if (g.transform is RectTransform)
            {
                UiInput.Enter(g);
                UiInput.Down(g);
                UiInput.Up(g);
                UiInput.Click(g);
            }
            Frame();
        }

        // ------------------------------------------------------------ the world

        // "X Y Z" (or "X,Y,Z") is a point; anything else is an object's path.
        static Vector3? Point(string arg)
        {
            var n = arg.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (n.Length == 3 && float.TryParse(n[0], NumberStyles.Float, Inv, out _)) return new Vector3(Num(n[0]), Num(n[1]), Num(n[2]));
            return null;
        }

        void Look(string arg)
        {
            Vector3 p;
            if (Point(arg) is Vector3 at) p = at;
            else
            {
                var g = Find(arg);
                var r = g.GetComponentInChildren<Renderer>();
                var c = g.GetComponentInChildren<Collider>();
                p = c != null ? c.bounds.center : r != null ? r.bounds.center : g.transform.position;
            }
            if (!PlayerCamera.Instance.LookAt(p)) Say("can't look now");
            Frame();
        }

        void Go(string arg)
        {
            Vector3 to = Point(arg) ?? Find(arg).transform.position;
            var mv = PlayerMovement.Instance;
            mv.WalkTo(to);
            for (int i = 0; i < 20000 && mv.IsWalking; i++) Frame();
            Frame();
            Say("at " + Fmt(mv.transform.position));
        }

        void Equip(string what)
        {
            var inv = PlayerInventory.Instance;
            for (int i = 0; i < inv.hotbarSlots.Count; i++)
            {
                var it = inv.hotbarSlots[i].ItemInstance;
                if (it != null && (string.Equals(it.ID, what, StringComparison.OrdinalIgnoreCase) || string.Equals(it.Name, what, StringComparison.OrdinalIgnoreCase)))
                { inv.Equip(i); Frame(); Say("holding " + it.Name); return; }
            }
            if (what == "none") { inv.Equip(-1); Frame(); return; }
            Say("error: no '" + what + "' in the inventory");
        }

        static string Fmt(Vector3 v) => string.Format(Inv, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);

        // ------------------------------------------------------------ eyes

        void Screen()
        {
            foreach (var c in Resources.FindObjectsOfTypeAll<Canvas>())
            {
                if (!c.isActiveAndEnabled || c.transform.parent != null && c.transform.parent.GetComponentInParent<Canvas>() != null) continue;
                var lines = new List<string>();
                Walk(c.transform, PathOf(c.transform), lines);
                if (lines.Count == 0) continue;
                Say("== " + c.name);
                foreach (var l in lines) Say(l);
            }
        }

        static void Walk(Transform t, string path, List<string> into)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var cv = t.GetComponent<Canvas>();
            if (cv != null && !cv.enabled) return;
            var cg = t.GetComponent<CanvasGroup>();
            if (cg != null && cg.alpha <= 0.01f) return;
            var inp = t.GetComponent<InputField>();
            if (inp != null) { into.Add("[input] " + path + " = " + inp.text); return; }
            var b = t.GetComponent<Button>();
            if (b != null && b.enabled) into.Add("[button" + (b.interactable ? "" : ", off") + "] " + path);
            var tx = t.GetComponent<Text>();
            if (tx != null && tx.enabled && !string.IsNullOrWhiteSpace(tx.text)) into.Add(path + ": " + tx.text.Replace("\n", " | "));
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), path + "/" + t.GetChild(i).name, into);
        }

        void Msgs()
        {
            foreach (var c in MessagesApp.Conversations)
            {
                Say("== " + c.DisplayName + (c.Read ? "" : " (unread)") + (c.Categories.Count > 0 ? " [" + string.Join(",", c.Categories) + "]" : ""));
                foreach (var m in c.messageHistory) Say((m.sender == Message.ESenderType.Player ? "  me: " : "  them: ") + m.text);
                for (int i = 0; i < c.currentResponses.Count; i++) Say("  reply> " + c.currentResponses[i].text);
                foreach (var s in c.OfferedSendables()) Say("  send> " + s.Text);
            }
        }

        void Reply(string text)
        {
            foreach (var c in MessagesApp.Conversations)
            {
                for (int i = 0; i < c.currentResponses.Count; i++)
                    if (string.Equals(c.currentResponses[i].text, text, StringComparison.OrdinalIgnoreCase)) { c.ResponseChosen(c.currentResponses[i]); Frame(); return; }
                foreach (var s in c.OfferedSendables())
                    if (string.Equals(s.Text, text, StringComparison.OrdinalIgnoreCase)) { s.Send(); Frame(); return; }
            }
            Say("error: no reply '" + text + "' offered");
        }

        void Status()
        {
            if (!LoadManager.Instance.IsGameLoaded) { Say("in the menu"); return; }
            var mm = MoneyManager.Instance;
            var tm = TimeManager.Instance;
            Say(string.Format(Inv, "cash {0:0.00}  bank {1:0.00}  rank {2} {3}  day {4} ({5}) {6:00}:{7:00}", mm.cashBalance, mm.onlineBalance,
                LevelManager.Instance.Rank, LevelManager.Instance.Tier, tm.ElapsedDays, tm.CurrentDay, tm.CurrentTime / 100, tm.CurrentTime % 100));
            var inv = PlayerInventory.Instance;
            var items = new List<string>();
            for (int i = 0; i < inv.hotbarSlots.Count; i++)
            {
                var it = inv.hotbarSlots[i].ItemInstance;
                if (it != null) items.Add((i == inv.EquippedSlot ? "*" : "") + it.Name + " x" + it.Quantity + " (" + it.ID + ")");
            }
            Say("inventory: " + (items.Count == 0 ? "empty" : string.Join(", ", items)));
            var sent = NotificationsManager.Instance.Sent;
            for (int i = notesShown; i < sent.Count; i++) Say("notification: " + sent[i].Title + " - " + sent[i].Subtitle);
            notesShown = sent.Count;
        }

        void Set(string arg)
        {
            var p = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 2) throw new ArgumentException("set cash|bank|rank|time VALUE");
            switch (p[0])
            {
                case "cash": MoneyManager.Instance.cashBalance = Num(p[1]); break;
                case "bank": MoneyManager.Instance.onlineBalance = Num(p[1]); break;
                case "rank":
                    if (!Enum.TryParse(p[1], true, out ERank r)) throw new ArgumentException("unknown rank '" + p[1] + "'");
                    LevelManager.Instance.Rank = r; break;
                case "time": TimeManager.Instance.SetTime(int.Parse(p[1], CultureInfo.InvariantCulture)); break;
                default: throw new ArgumentException("set cash|bank|rank|time VALUE");
            }
            Frame();
        }

        // ------------------------------------------------------------ another mod's calls

        void Api(string arg)
        {
            var p = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) throw new ArgumentException("api MEMBER ARGS");
            Type t = typeof(CryptoTraderApi);
            string name = p[0];
            var args = p.Skip(1).ToArray();
            object result;
            var prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            var field = t.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field != null) result = field.GetValue(null);
            else if (prop != null)
            {
                if (args.Length == 0) result = prop.GetValue(null);
                else { prop.SetValue(null, Convert(args, prop.PropertyType)); result = prop.GetValue(null); }
            }
            else
            {
                var m = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(x => x.Name == name && Arity(x, args.Length)).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m == null) throw new ArgumentException("no CryptoTraderApi member '" + name + "' taking " + args.Length + " arguments");
                var ps = m.GetParameters();
                var call = new object[ps.Length];
                int a = 0;
                for (int i = 0; i < ps.Length; i++)
                {
                    int w = Width(ps[i].ParameterType);
                    call[i] = a < args.Length ? Convert(args.Skip(a).Take(w).ToArray(), ps[i].ParameterType) : ps[i].DefaultValue;
                    a += w;
                }
                result = m.Invoke(null, call);
                if (m.ReturnType == typeof(void)) { Frame(); Say(name + ": done"); return; }
            }
            Frame();
            Say(name + " = " + Show(result));
        }

        // How many typed words an argument takes: x y z for a Vector3, r g b a for a Color.
        static int Width(Type t) => t == typeof(Vector3) ? 3 : t == typeof(Color) ? 4 : 1;

        static bool Arity(MethodInfo m, int n)
        {
            var ps = m.GetParameters();
            int need = ps.Sum(x => Width(x.ParameterType)), min = ps.Where(x => !x.HasDefaultValue).Sum(x => Width(x.ParameterType));
            return n >= min && n <= need;
        }

        static object Convert(string[] a, Type t)
        {
            string s = string.Join(" ", a);
            if (t == typeof(string)) return s;
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(Vector3)) { var v = a.Select(Num).ToArray(); return new Vector3(v[0], v[1], v[2]); }
            if (t == typeof(Color)) { var c = a.Select(Num).ToArray(); return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f); }
            return System.Convert.ChangeType(s, t, Inv);
        }

        static string Show(object r)
        {
            if (r == null) return "null";
            if (r is string s) return "\"" + s.Replace("\n", " | ") + "\"";
            if (r is float f) return f.ToString("0.######", Inv);
            if (r is Vector3 v) return Fmt(v);
            if (r is Object uo) return uo == null ? "null" : uo.GetType().Name + " '" + uo.name + "'";
            if (r is System.Collections.IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]";
            var fields = r.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            if (r.GetType().IsValueType && !r.GetType().IsPrimitive && fields.Length > 0)
                return "{" + string.Join(", ", fields.Select(x => x.Name + "=" + Show(x.GetValue(r)))) + "}";
            return System.Convert.ToString(r, Inv);
        }
    }
}
