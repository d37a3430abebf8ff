/*
 * Draws the PC case's sprites and screen textures pixel by pixel, and enforces the rules for
 * building a rig: which part kind fits which slot, and which parts must be installed before others
 * or removed before others. An install goes through BuildInstall, which checks the spare count and
 * WhyNotInstall, then takes the spare, fills the slot and re-evaluates the rig. BuildRemove checks
 * WhyNotRemove before RemovePart. FirstFreeSlot tries each slot from SlotsFor in turn.
 * BuildPcScreen builds a world-space canvas and rescales the shared UI metrics U, cornerMult and
 * borderW while the screen's content is built. The texture helpers are built on first call and
 * kept in fields or in gradCache.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace CryptoMod
{
	public partial class Core : MelonMod
	{
		/// <summary>
		/// Builds a rounded-rectangle ring. d is how far a pixel centre lies inside the rounded
		/// edge of corner radius R, and alpha is only non-zero for 0 &lt; d &lt; thick, with a
		/// half-pixel soft edge. For example, pixel (32,1) has d = 20 - 18.5 = 1.5 and alpha 1.
		/// Pixel (32,5) has d = 5.5 and alpha 0. The 22-pixel border set on the sprite lets it
		/// stretch as a 9-slice without distorting the corners.
		/// </summary>
		private Sprite OutlineSprite()
		{
			if (outlineSprite != null) return outlineSprite;
			int n = 64;
			int R = 20;
			float thick = 3.2f;
			Texture2D tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Clamp;
			for (int y = 0; y < n; y++)
			{
				for (int x = 0; x < n; x++)
				{
					float dx = x + 0.5f;
					float dy = y + 0.5f;
					float ex = Mathf.Clamp(dx, R, n - R);
					float ey = Mathf.Clamp(dy, R, n - R);
					float d = R - Mathf.Sqrt((dx - ex) * (dx - ex) + (dy - ey) * (dy - ey));
					float a = Mathf.Clamp01(d + 0.5f) * Mathf.Clamp01(thick - d + 0.5f);
					tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
				}
			}
			tex.Apply();
			outlineSprite = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(R + 2, R + 2, R + 2, R + 2));
			return outlineSprite;
		}

		/** The inside of the case, seen through the side panel. */
		private Sprite InteriorSprite()
		{
			// Layers are painted in order on normalised u,v coordinates, and each later test
			// overwrites the earlier colour. The order is: a violet glow fading out by v = 0.625,
			// a board rectangle, a fan ring with a dark hub, a striped block, a dark bottom band
			// with a violet edge line, and a pink-to-cyan strip at the left.
			if (interiorSprite != null) return interiorSprite;
			int w = 192;
			int h = 200;
			Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Clamp;
			Color32[] px = new Color32[w * h];
			Color back = new Color(0.03f, 0.025f, 0.06f, 1f);
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					float u = (float)x / w;
					float v = (float)y / h;
					Color col = back;
					col += RgbViolet * (0.25f * Mathf.Clamp01(1f - v * 1.6f));
					if (u > 0.36f && u < 0.95f && v > 0.3f && v < 0.95f) col = new Color(0.07f, 0.065f, 0.1f, 1f);
					float fx = u - 0.62f;
					float fy = v - 0.72f;
					float fd = Mathf.Sqrt(fx * fx + fy * fy * 1.1f);
					if (fd < 0.12f && fd > 0.085f) col = RgbCyan;
					else if (fd <= 0.085f) col = new Color(0.12f, 0.12f, 0.16f, 1f);
					// (int)(u*100) % 4 < 2 gives alternating stripes two percent wide. For
					// example, u = 0.81 gives 81 % 4 = 1, which is drawn, and u = 0.83 gives 3,
					// which is skipped.
					if (u > 0.8f && u < 0.9f && v > 0.55f && v < 0.9f && (int)(u * 100f) % 4 < 2) col = new Color(0.85f, 0.45f, 1f, 1f);
					if (v < 0.22f && u > 0.04f && u < 0.96f) col = new Color(0.06f, 0.06f, 0.08f, 1f);
					if (v < 0.215f && v > 0.2f && u > 0.06f && u < 0.94f) col = RgbViolet;
					if (u > 0.015f && u < 0.035f && v > 0.05f && v < 0.95f) col = Color.Lerp(RgbPink, RgbCyan, v);
					// Color addition also adds the alpha of the glow, so alpha is reset to 1.
					col.a = 1f;
					px[y * w + x] = col;
				}
			}
			tex.SetPixels32(px);
			tex.Apply();
			interiorSprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f);
			return interiorSprite;
		}

		// ------------------------------------------------------------------ rig building

		private static string FanSlotName(int i)
		{
			// Fan indices 0 to 2 are side fans, 3 to 5 are bottom fans, 6 is the rear fan and 7
			// onward are top fans. For example, i = 7 gives "Top fan 1".
			if (i < 3) return "Side fan " + (i + 1);
			if (i < 6) return "Bottom fan " + (i - 2);
			if (i == 6) return "Rear fan";
			return "Top fan " + (i - 6);
		}

		private static IEnumerable<string> BuildParts(RigState r)
		{
			yield return r.Board;
			yield return r.Ssd;
			yield return r.Hdd;
			foreach (string f in r.Fans) yield return f;
		}

		/** Water coolers - their radiator takes the top fan spots. */
		private static bool IsAio(string coolerId)
		{
			return coolerId == "cool3" || coolerId == "cool4" || coolerId == "cool5";
		}

		/// <summary>
		/// Fills in a board chosen by AutoBoard, a default SSD and fans 0 to 6 wherever they are
		/// null. Top fan entries at index 7 and up are left as they are.
		/// </summary>
		private static void MigrateOldRig(RigState r)
		{
			if (r.Board == null) r.Board = AutoBoard(r);
			if (r.Ssd == null) r.Ssd = "ssd0";
			for (int i = 0; i < 7; i++) if (r.Fans[i] == null) r.Fans[i] = "fan2";
		}

		/** The cheapest board that fits the rig's CPU, memory and card count. */
		private static string AutoBoard(RigState r)
		{
			// The memory type comes from the first RAM entry that Hardware knows. cardsNeeded is
			// the highest occupied GPU index plus one, so a single card in slot 2 needs 3 slots.
			PartDef cpu = Hardware.Get(r.Cpu);
			string mem = null;
			foreach (string id in r.Ram)
			{
				PartDef ram = Hardware.Get(id);
				if (ram != null)
				{
					mem = ram.Mem;
					break;
				}
			}
			int cardsNeeded = 0;
			for (int i = 0; i < r.Gpu.Length; i++) if (r.Gpu[i] != null) cardsNeeded = i + 1;
			// With no known CPU, boards are matched against "LGA1700".
			string socket = cpu != null ? cpu.Socket : "LGA1700";
			PartDef best = null;
			int bestScore = int.MaxValue;
			foreach (PartDef p in Hardware.All)
			{
				if (p.Kind != PartKind.Board || p.Socket != socket) continue;
				// Lower scores win: the board's tier, plus 100 for the wrong memory type, plus 50
				// for too few card slots. For example, a tier-2 board with the wrong memory scores
				// 102 and loses to a matching tier-5 board scoring 5. The strict < keeps the
				// earliest board in Hardware.All on ties.
				int score = p.Tier;
				if (mem != null && p.Mem != mem) score += 100;
				if (p.Slots < cardsNeeded) score += 50;
				if (score < bestScore)
				{
					bestScore = score;
					best = p;
				}
			}
			// Falls back to "mb0" when no board has the socket.
			return best != null ? best.Id : "mb0";
		}

		/// <summary>
		/// Maps a part kind to its slot numbers: GPUs 0 to 3, CPU 4, PSU 7, cooler 8, RAM 9 and 10,
		/// then the named board, SSD, HDD and fan slot constants. Any other kind gets an empty
		/// list.
		/// </summary>
		internal static List<int> SlotsFor(PartKind k)
		{
			List<int> list = new List<int>();
			switch (k)
			{
				case PartKind.GPU:
					for (int i = 0; i < 4; i++) list.Add(i);
					break;
				case PartKind.CPU:
					list.Add(4);
					break;
				case PartKind.PSU:
					list.Add(7);
					break;
				case PartKind.Cooler:
					list.Add(8);
					break;
				case PartKind.RAM:
					list.Add(9);
					list.Add(10);
					break;
				case PartKind.Board:
					list.Add(SlotBoard);
					break;
				case PartKind.SSD:
					list.Add(SlotSsd);
					break;
				case PartKind.HDD:
					list.Add(SlotHdd);
					break;
				case PartKind.Fan:
					for (int i = 0; i < FanSlots; i++) list.Add(SlotFan0 + i);
					break;
			}
			return list;
		}

		/// <summary>
		/// Returns null when the install is allowed, otherwise the refusal text. The checks run in
		/// order: known part, matching slot kind, empty slot, then the dependencies for the part's
		/// kind.
		/// </summary>
		private static string WhyNotInstall(RigState r, PartDef d, int slot)
		{
			if (d == null) return "Unknown part.";
			if (!SlotsFor(d.Kind).Contains(slot)) return "That part doesn't go there.";
			if (SlotPart(r, slot) != null) return SlotName(slot) + " is already used.";
			PartDef board = Hardware.Get(r.Board);
			switch (d.Kind)
			{
				case PartKind.CPU:
					if (board == null) return "Install the motherboard first.";
					if (d.Socket != board.Socket) return "Wrong socket: this CPU needs " + SocketBoard(d.Socket) + ", the board is " + board.Socket + ".";
					break;
				case PartKind.Cooler:
					if (Hardware.Get(r.Cpu) == null) return "Install the CPU first - the cooler sits on it.";
					if (IsAio(d.Id))
					{
						// Top fans are the Fans entries from index 7 up, which is where an AIO
						// radiator would sit.
						for (int i = 7; i < FanSlots; i++) if (r.Fans[i] != null) return "Take the top fans out first - the radiator goes there.";
					}
					break;
				case PartKind.RAM:
					if (board == null) return "Install the motherboard first.";
					if (d.Mem != board.Mem) return "Wrong memory: this board takes " + board.Mem + ", this is " + d.Mem + ".";
					break;
				case PartKind.SSD:
					if (board == null) return "Install the motherboard first.";
					if (r.Gpu[0] != null) return "Take out the graphics card in PCIe slot 1 first - it covers the M.2 slot.";
					break;
				case PartKind.GPU:
					if (board == null) return "Install the motherboard first.";
					// The GPU slot number is its PCIe position, so any slot at or past board.Slots
					// is refused. Boards with 4 or more slots are described as "3 slots + riser".
					// For example, a 2-slot board gives "... has 2 card slots."
					if (slot >= board.Slots) return board.Short + " has " + (board.Slots >= 4 ? "3 slots + riser" : board.Slots + (board.Slots == 1 ? " card slot" : " card slots")) + ".";
					break;
				case PartKind.Board:
					break;
				case PartKind.Fan:
					// slot - SlotFan0 gives the fan index, and index 7 and up are the top spots
					// taken by an AIO radiator.
					if (slot - SlotFan0 >= 7 && IsAio(r.Cooler)) return "The water cooler's radiator is in the top fan spots.";
					break;
			}
			return null;
		}

		private static string SocketBoard(string socket)
		{
			if (socket == "AM5") return "an AMD AM5 board";
			if (socket == "sTR5") return "the TRX50 Threadripper board";
			return "an Intel LGA1700 board";
		}

		/// <summary>
		/// Mirrors the install dependencies in reverse: the board comes out last, the CPU (slot 4)
		/// only after its cooler, and the SSD only once PCIe slot 1 is empty.
		/// </summary>
		private static string WhyNotRemove(RigState r, int slot)
		{
			string part = SlotPart(r, slot);
			if (part == null) return "Nothing there.";
			if (slot == SlotBoard)
			{
				if (r.Cpu != null || r.Ram[0] != null || r.Ram[1] != null || r.Ssd != null || r.Cooler != null) return "Take out the CPU, cooler, RAM and SSD first.";
				foreach (string g in r.Gpu) if (g != null) return "Take out the graphics cards first.";
			}
			if (slot == 4 && r.Cooler != null) return "Take the cooler off first - it sits on the CPU.";
			if (slot == SlotSsd && r.Gpu[0] != null) return "Take out the graphics card in PCIe slot 1 first - it covers the SSD.";
			return null;
		}

		/// <summary>
		/// Returns the first slot in SlotsFor order that accepts the part, or -1 with a reason in
		/// why. d must not be null. An "already used" reason is replaced by the first later reason
		/// that is not about occupancy, because that reason says more. If every slot was only
		/// occupied, the text becomes "All ... spots are full." If the kind has no slots at all,
		/// the text is "No room for it."
		/// </summary>
		private static int FirstFreeSlot(RigState r, PartDef d, out string why)
		{
			why = null;
			string best = null;
			foreach (int slot in SlotsFor(d.Kind))
			{
				string reason = WhyNotInstall(r, d, slot);
				if (reason == null) return slot;
				if (best == null || (best.EndsWith("already used.") && !reason.EndsWith("already used."))) best = reason;
			}
			why = best ?? "No room for it.";
			if (why.EndsWith("already used.")) why = "All " + Hardware.KindName(d.Kind).ToLowerInvariant() + " spots are full.";
			return -1;
		}

		/** Result text; a leading '!' marks a refusal. */
		private string BuildInstall(PcData pc, string id, int slot)
		{
			RigState r = RigOf(pc);
			PartDef d = Hardware.Get(id);
			// The spare count is checked first and TakeSpare runs only after validation, so a
			// refused install does not use up a part.
			if (SpareCount(id) <= 0) return "!You don't have that part.";
			string why = WhyNotInstall(r, d, slot);
			if (why != null) return "!" + why;
			TakeSpare(id);
			SetSlot(r, slot, id);
			// Errors from EvaluateRig are swallowed, so the part stays installed even if
			// evaluation throws.
			try { EvaluateRig(r, false); } catch { }
			// Only kinds that have several slots name the slot in the message.
			bool named = d.Kind == PartKind.GPU || d.Kind == PartKind.RAM || d.Kind == PartKind.Fan;
			return d.Short + " installed" + (named ? " (" + SlotName(slot) + ")." : ".");
		}

		private string BuildRemove(PcData pc, int slot)
		{
			RigState r = RigOf(pc);
			string why = WhyNotRemove(r, slot);
			if (why != null) return "!" + why;
			return RemovePart(pc, slot);
		}

		/// <summary>
		/// Either RAM slot is enough. The HDD, GPUs and fans are not checked. Returns a
		/// comma-separated list, or null when nothing is missing.
		/// </summary>
		private static string MissingForStart(RigState r)
		{
			List<string> missing = new List<string>();
			if (Hardware.Get(r.Board) == null) missing.Add("motherboard");
			if (Hardware.Get(r.Cpu) == null) missing.Add("CPU");
			if (Hardware.Get(r.Cooler) == null) missing.Add("CPU cooler");
			if (Hardware.Get(r.Ram[0]) == null && Hardware.Get(r.Ram[1]) == null) missing.Add("RAM");
			if (Hardware.Get(r.Ssd) == null) missing.Add("SSD");
			if (Hardware.Get(r.Psu) == null) missing.Add("power supply");
			return missing.Count == 0 ? null : string.Join(", ", missing.ToArray());
		}

		// ------------------------------------------------------------------ the PC screen

		private void EnsureUiBasics()
		{
			Gfx.Init();
			if (roundSprite == null) roundSprite = MakeRoundSprite();
			if (uiFont == null)
			{
				// Reuses the font of the first loaded Text that has one, and falls back to the OS
				// Arial font.
				foreach (Text t in Resources.FindObjectsOfTypeAll<Text>())
				{
					if (t != null && t.font != null)
					{
						uiFont = t.font;
						break;
					}
				}
				if (uiFont == null) uiFont = Font.CreateDynamicFontFromOSFont("Arial", 14);
			}
		}

		private void BuildPcScreen(PcData pc, Transform root)
		{
			EnsureUiBasics();
			GameObject go = Compat.UiGO("Screen");
			RectTransform rt = Compat.RT(go.transform);
			rt.SetParent(root, false);
			rt.pivot = kit.ScrPivot;
			rt.sizeDelta = kit.ScrSize;
			rt.localPosition = kit.ScrPos;
			rt.localRotation = kit.ScrRot;
			rt.localScale = kit.ScrScale;
			Canvas canvas = go.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.WorldSpace;
			// The raycaster starts disabled and is turned on only by SetPcScreenMode while the PC
			// is in use.
			GraphicRaycaster ray = go.AddComponent<GraphicRaycaster>();
			ray.enabled = false;
			pc.Screen = canvas;
			pc.Raycaster = ray;
			// scale the UI metrics to this screen while its content is built
			float h = Mathf.Max(1f, kit.ScrSize.y);
			float oldU = U;
			float oldCorner = cornerMult;
			float oldBorder = borderW;
			// Metrics scale with screen height. For example, h = 620 gives U = 10, cornerMult = 10
			// / 8.68 ≈ 1.15 and borderW ≈ 1.48.
			U = h / 62f;
			cornerMult = 10f / Mathf.Max(1f, h * 0.014f);
			borderW = Mathf.Max(1f, h / 420f);
			try
			{
				BuildPcScreenContent(pc, rt);
			}
			finally
			{
				// Restored in finally, so other UI built later never keeps this screen's scale,
				// even if building the content throws.
				U = oldU;
				cornerMult = oldCorner;
				borderW = oldBorder;
			}
		}

		/// <summary>
		/// In use shows the desktop layer and hides the lock layer. Leaving use also closes any
		/// open window and the power menu. Clicks reach the screen only while it is in use.
		/// </summary>
		private void SetPcScreenMode(PcData pc, bool inUse)
		{
			if (pc.LockLayer != null) pc.LockLayer.SetActive(!inUse);
			if (pc.DesktopLayer != null) pc.DesktopLayer.SetActive(inUse);
			if (pc.Window != null && !inUse) pc.Window.SetActive(false);
			if (pc.PowerMenu != null && !inUse) pc.PowerMenu.SetActive(false);
			if (pc.Raycaster != null) pc.Raycaster.enabled = inUse;
		}

		private void TogglePowerMenu(PcData pc)
		{
			if (pc.PowerMenu == null) return;
			pc.PowerMenu.SetActive(!pc.PowerMenu.activeSelf);
			// Opening and closing both reset PickArm to zero and the label to "Pick up".
			pc.PickArm = 0f;
			if (pc.PickLabel != null) pc.PickLabel.text = Lang.T("Pick up");
		}

		/** A sunset over water with tree lines on both banks. */
		private Sprite Wallpaper()
		{
			if (wallpaper != null) return wallpaper;
			int w = 640;
			int h = 360;
			Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Clamp;
			tex.filterMode = FilterMode.Bilinear;
			Color32[] px = new Color32[w * h];
			Color skyTop = new Color(0.1f, 0.06f, 0.24f);
			Color skyMid = new Color(0.42f, 0.22f, 0.55f);
			Color skyLow = new Color(0.98f, 0.58f, 0.45f);
			Color hillFar = new Color(0.36f, 0.22f, 0.5f);
			Color hillNear = new Color(0.22f, 0.13f, 0.34f);
			Color treeCol = new Color(0.07f, 0.05f, 0.13f);
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					float u = x / 640f;
					float v = y / 360f;
					Color o;
					// v = 0.3 is the horizon, with sky above and water below. q rescales the sky
					// from 0 to 1: its lowest 35% blends from skyLow to skyMid, and the rest
					// blends from skyMid to skyTop.
					if (v >= 0.3f)
					{
						float q = (v - 0.3f) / 0.7f;
						o = q < 0.35f ? Color.Lerp(skyLow, skyMid, q / 0.35f) : Color.Lerp(skyMid, skyTop, (q - 0.35f) / 0.65f);
						float sx = (u - 0.55f) * 1.6f;
						float sy = v - 0.42000002f;
						// A Gaussian sun glow centred at u = 0.55, v = 0.42, stretched sideways by
						// the 1.6 factor on sx.
						float sun = Mathf.Exp(-(sx * sx + sy * sy) * 18f);
						o = Color.Lerp(o, new Color(1f, 0.82f, 0.62f), sun * 0.85f);
						// Stars appear only in the upper sky (q > 0.55), on pixels whose hash
						// exceeds 0.9975.
						if (q > 0.55f && Hash(x, y) > 0.9975f) o = Color.Lerp(o, Color.white, 0.8f);
						// The heights of the far and near hill ridges come from summed sines of u.
						// The near ridge is drawn over the far one.
						float far = 0.45000002f + 0.07f * Mathf.Sin(u * 7f + 1.3f) + 0.035f * Mathf.Sin(u * 17f + 0.4f) - 0.05f * Mathf.Abs(u - 0.6f);
						float near = 0.37f + 0.05f * Mathf.Sin(u * 5f + 4.1f) + 0.02f * Mathf.Sin(u * 23f);
						if (v < far) o = Color.Lerp(hillFar, o, 0.15f);
						if (v < near) o = hillNear;
						if (InTree(u, v, 0.3f)) o = treeCol;
					}
					else
					{
						// depth runs from 0 at the horizon to 1 at the bottom edge. The glint
						// column narrows as depth grows and lights every third band of 1/90 in v.
						float depth = (0.3f - v) / 0.3f;
						o = Color.Lerp(new Color(0.8f, 0.45f, 0.45f), new Color(0.12f, 0.07f, 0.22f), Mathf.Pow(depth, 0.6f));
						float glint = Mathf.Abs(u - 0.55f) < 0.06f * (1f - depth) && (int)(v * 90f) % 3 == 0 ? 0.35f : 0f;
						o = Color.Lerp(o, new Color(1f, 0.8f, 0.6f), glint);
						// Trees are mirrored about the horizon, compressed by 0.8, and drawn only
						// in the top quarter of the water.
						if (InTree(u, 0.3f + (0.3f - v) * 0.8f, 0.3f) && depth < 0.25f) o = Color.Lerp(o, treeCol, 0.6f);
					}
					o.a = 1f;
					px[y * w + x] = o;
				}
			}
			tex.SetPixels32(px);
			tex.Apply();
			wallpaper = Sprite.Create(tex, new Rect(0, 0, 640f, 360f), new Vector2(0.5f, 0.5f), 100f);
			return wallpaper;
		}

		/// <summary>
		/// Mixes the two coordinates into an int and keeps its low 16 bits. The &amp; 65535 keeps
		/// the result non-negative, so it lies in [0, 1].
		/// </summary>
		private static float Hash(int x, int y)
		{
			int n = x * 374761393 + y * 668265263;
			n = (n ^ (n >> 13)) * 1274126177;
			return ((n ^ (n >> 16)) & 65535) / 65535f;
		}

		/// <summary>
		/// Trees stand only at u &lt; 0.3 or u &gt; 0.74, one cone per column 0.022 wide. Each
		/// column's base height, 0.05 to 0.11, is fixed by Hash(idx, 7). On the left the height is
		/// scaled from ×1.2 at u = 0 down to ×0.75 at u = 0.3. On the right it grows from ×0.5 at u
		/// = 0.74 to about ×1.33 at u = 1.
		/// </summary>
		private static bool InTree(float u, float v, float horizon)
		{
			bool left = u < 0.3f;
			bool right = u > 0.74f;
			if (!left && !right) return false;
			float cell = 0.022f;
			float idx = Mathf.Floor(u / cell);
			float centre = (idx + 0.5f) * cell;
			float height = 0.05f + 0.06f * Hash((int)idx, 7);
			if (left) height *= 1.2f - u * 1.5f;
			else height *= (u - 0.74f) * 3.2f + 0.5f;
			// t is the fraction of the way up the tree. The half-width shrinks linearly from 0.55
			// cells at the base to 0 at the tip.
			float t = (v - horizon) / Mathf.Max(0.01f, height);
			if (t < 0f || t > 1f) return false;
			return Mathf.Abs(u - centre) < cell * 0.55f * (1f - t);
		}

		private static Color HexColor(string h)
		{
			try
			{
				// Reads the first six hex digits after any leading '#', and any further digits are
				// ignored. For example, "#FF8000" gives (1, 0.502, 0). Null, short or non-hex
				// input returns magenta.
				h = h.TrimStart('#');
				int v = Convert.ToInt32(h.Substring(0, 6), 16);
				return new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f, 1f);
			}
			catch
			{
				return new Color(1f, 0f, 1f, 1f);
			}
		}

		private Font MonoFont()
		{
			if (monoFont != null) return monoFont;
			try
			{
				// Tries monospaced OS fonts, ignores any error, then falls back to uiFont, which
				// is only set after EnsureUiBasics has run.
				monoFont = Font.CreateDynamicFontFromOSFont(new string[] { "Consolas", "Lucida Console", "Courier New" }, 32);
			}
			catch { }
			if (monoFont == null) monoFont = uiFont;
			return monoFont;
		}

		private static Texture2D ScanTex()
		{
			if (scanTex != null) return scanTex;
			// One 30% black row followed by three clear rows, repeated with point filtering.
			// Scanlines stretches uvRect so the tile repeats `lines` times, giving that many dark
			// lines.
			Texture2D tex = new Texture2D(1, 4, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Repeat;
			tex.filterMode = FilterMode.Point;
			scanTex = tex;
			scanTex.SetPixels(new Color[] { new Color(0f, 0f, 0f, 0.3f), tClear, tClear, tClear });
			scanTex.Apply();
			return scanTex;
		}

		private static Texture2D VignetteTex()
		{
			if (vignetteTex != null) return vignetteTex;
			Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Clamp;
			vignetteTex = tex;
			for (int y = 0; y < 64; y++)
			{
				for (int x = 0; x < 64; x++)
				{
					float dx = (x + 0.5f) / 64f * 2f - 1f;
					float dy = (y + 0.5f) / 64f * 2f - 1f;
					// Alpha is 0 inside d = 0.55 and rises smoothly to 1 at d = 1.25. A corner (d
					// ≈ 1.26) is fully opaque, and an edge midpoint (d ≈ 0.89) is about 0.49.
					float d = Mathf.Sqrt(dx * dx * 0.8f + dy * dy * 0.8f);
					vignetteTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.55f, 1.25f, d))));
				}
			}
			vignetteTex.Apply();
			return vignetteTex;
		}

		private static Texture2D GradTex(Color a, Color b, bool radial)
		{
			// The key combines the mode with both colour strings, so colours that format the same
			// share a texture. The null check also catches cached textures that Unity has
			// destroyed.
			string key = (radial ? "r" : "v") + a.ToString() + b.ToString();
			Texture2D tex;
			if (gradCache.TryGetValue(key, out tex) && tex != null) return tex;
			int w = radial ? 64 : 2;
			int h = 64;
			tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Clamp;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					float t;
					if (radial)
					{
						float dx = (x + 0.5f) / w * 2f - 1f;
						float dy = (y + 0.5f) / h * 2f - 1f;
						// The radial blend reaches b at distance 1.3, so the corners (about 1.39)
						// are clamped to b.
						t = Mathf.Clamp01(Mathf.Sqrt(dx * dx + dy * dy) / 1.3f);
					}
					else t = 1f - (y + 0.5f) / h;
					tex.SetPixel(x, y, Color.Lerp(a, b, t));
				}
			}
			tex.Apply();
			gradCache[key] = tex;
			return tex;
		}

		private static Texture2D GridTex()
		{
			if (gridTex != null) return gridTex;
			Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Repeat;
			tex.filterMode = FilterMode.Bilinear;
			gridTex = tex;
			for (int y = 0; y < 32; y++)
			{
				// Only row 0 and column 0 are tinted, so with Repeat wrapping the texture tiles
				// into a faint grid.
				for (int x = 0; x < 32; x++) gridTex.SetPixel(x, y, x == 0 || y == 0 ? new Color(0.7f, 0.6f, 1f, 0.07f) : tClear);
			}
			gridTex.Apply();
			return gridTex;
		}

		private static Texture2D DiagTex()
		{
			if (diagTex != null) return diagTex;
			Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
			tex.wrapMode = TextureWrapMode.Clamp;
			diagTex = tex;
			for (int y = 0; y < 64; y++)
			{
				for (int x = 0; x < 64; x++)
				{
					// t goes from about 0.008 at the top-left texel to about 0.99 at the
					// bottom-right, so the shade darkens toward the bottom-right, reaching 0.55
					// alpha.
					float t = (x / 64f + (1f - y / 64f)) * 0.5f;
					diagTex.SetPixel(x, y, new Color(0f, 0f, 0f, Mathf.Lerp(0f, 0.55f, t)));
				}
			}
			diagTex.Apply();
			return diagTex;
		}

		private RawImage NewRaw(string name, Transform p, float x0, float y0, float x1, float y1, Texture tex, Color c)
		{
			RectTransform r = NewRT(name, p, x0, y0, x1, y1);
			RawImage img = r.gameObject.AddComponent<RawImage>();
			img.texture = tex;
			img.color = c;
			// Decorative overlays do not take raycasts, so they never block clicks on controls
			// beneath them.
			img.raycastTarget = false;
			return img;
		}

		private void Scanlines(Transform p, float lines)
		{
			RawImage img = NewRaw("Scan", p, 0f, 0f, 1f, 1f, ScanTex(), Color.white);
			img.uvRect = new Rect(0f, 0f, 1f, lines);
		}

		private Text MonoText(string name, Transform p, float x0, float y0, float x1, float y1, string s, float size, Color c, TextAnchor a = TextAnchor.MiddleLeft, bool glow = false)
		{
			Text t = NewText(name, p, x0, y0, x1, y1, s, size, c, a, false);
			t.font = MonoFont();
			if (glow) Glow(t, c);
			return t;
		}

		private static void Glow(Graphic g, Color c)
		{
			Outline o = g.gameObject.AddComponent<Outline>();
			o.effectColor = new Color(c.r, c.g, c.b, 0.22f);
			o.effectDistance = new Vector2(1.6f, -1.6f);
		}

		/** Thin outline frame of four edge strips. */
		private RectTransform Frame(string name, Transform p, float x0, float y0, float x1, float y1, Color c, float px)
		{
			RectTransform f = NewRT(name, p, x0, y0, x1, y1);
			// The rows are the top, bottom, left and right edges, each given as an anchor min and
			// max pair.
			Vector2[,] e = new Vector2[,] { { new Vector2(0f, 1f), new Vector2(1f, 1f) }, { new Vector2(0f, 0f), new Vector2(1f, 0f) }, { new Vector2(0f, 0f), new Vector2(0f, 1f) }, { new Vector2(1f, 0f), new Vector2(1f, 1f) } };
			for (int i = 0; i < 4; i++)
			{
				GameObject g = Compat.UiGO("E" + i);
				RectTransform r = Compat.RT(g.transform);
				r.SetParent(f, false);
				r.anchorMin = e[i, 0];
				r.anchorMax = e[i, 1];
				// Each strip is px thick and grows inward from its edge: the top strip extends
				// down, the bottom up, the left to the right and the right to the left. This keeps
				// the frame inside the rect.
				r.offsetMin = i == 0 ? new Vector2(0f, -px) : (i == 3 ? new Vector2(-px, 0f) : Vector2.zero);
				r.offsetMax = i == 1 ? new Vector2(0f, px) : (i == 2 ? new Vector2(px, 0f) : Vector2.zero);
				Image m = g.AddComponent<Image>();
				m.color = c;
				m.raycastTarget = false;
			}
			return f;
		}
	}
}
