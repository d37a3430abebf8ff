/*
 * Describes a desk, monitor, keyboard, mouse, office chair and a fallback tower case as a PcKit: a
 * list of parts (shared cube or cylinder mesh, one material, a kit-space matrix) plus a list of
 * glow descriptions, all built from code. BuildKit fills that kit, measures its bounds, and sets
 * where the screen widgets, camera and prompts sit; it returns null when LitBase yields nothing.
 * The kit is read back through the kit field when ASIC boxes, cubes and glow canvases are made, so
 * those need a built kit first. RefreshRigVisual then reads the rig's state and updates the card
 * lights, ASIC boxes, fan glows and the on-screen widget text and bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Equipping;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Storage;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using Il2CppScheduleOne.NPCs;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        //  -------------------------------------------------
        //  The PC kit: desk, monitor, keyboard, chair and a tower case,
        //  built from code out of plain boxes and cylinders.
        // ------------------------------------------------- 

        private Sprite FanSprite()
        {
            // The sprite is cached in the fanSprite field, so only the first call pays for drawing
            // it.
            if (fanSprite == null)
            {
                // A white ring, a hub, and curved blades between them. The
                // sprite is built once and shared by every fan glow.
                fanSprite = Gfx.Shape(96, delegate (float x, float y)
                {
                    // The predicate is asked point by point whether that point is filled; r is its
                    // distance from the shape's centre, and all the thresholds below are radii in
                    // those same units.
                    float r = Mathf.Sqrt(x * x + y * y);
                    // The outer ring is the band between radius 0.84 and 0.96.
                    if (r <= 0.96f && r >= 0.84f) return true;
                    // The hub is the solid disc inside radius 0.16.
                    if (r < 0.16f) return true;
                    // Adding r * 2.4 to the angle twists it with distance, so each blade curves;
                    // at r = 0.5 the twist is 1.2 radians.
                    float a = Mathf.Atan2(y, x) + r * 2.4f;
                    // cos(7a) peaks seven times per turn, so seven blades appear, each only where
                    // the cosine is above 0.62, and only in the band from 0.20 to 0.76, which
                    // leaves gaps against both the hub and the ring.
                    return r > 0.20f && r < 0.76f && Mathf.Cos(a * 7f) > 0.62f;
                });
            }
            return fanSprite;
        }

        /// <summary>
        /// Parts are appended in a fixed order: desk, monitor, desk items, the optional tower, then
        /// the chair. The desk bounds are taken before the chair is added, and the chair is
        /// measured by its index range, so changing that order changes both boxes.
        /// </summary>
        private PcKit BuildKit()
        {
            // Without LitBase no kit is built at all, and callers get null.
            if (LitBase() == null) return null;

            PcKit k = new PcKit();
            // Creating a primitive is only a way to reach its mesh; the GameObject is destroyed at
            // once, so nothing is left in the scene, while the mesh reference is kept for every
            // Box and AddCube.
            GameObject gp = GameObject.CreatePrimitive(PrimitiveType.Cube);
            k.Cube = gp.GetComponent<MeshFilter>().sharedMesh;
            UnityEngine.Object.DestroyImmediate(gp);
            gp = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            k.Cylinder = gp.GetComponent<MeshFilter>().sharedMesh;
            UnityEngine.Object.DestroyImmediate(gp);

            // Materials. Desk wood is the game's own where it can be found;
            // everything else is made here.
            Material wood = FindGameMaterial("wood_mediumbrown");
            // Whether the game's wood was found is kept for the log line at the end.
            k.WoodFromGame = wood != null;
            if (wood == null) wood = MakeMat("Wood", new Color(0.55f, 0.36f, 0.20f, 1f), 0.35f, 0f);
            Material metal = MakeMat("BlackMetal", new Color(0.055f, 0.055f, 0.065f, 1f), 0.55f, ScrW);
            Material plastic = MakeMat("Plastic", new Color(0.07f, 0.07f, 0.08f, 1f), 0.35f, 0f);
            Material bezel = MakeMat("Bezel", new Color(TopT, TopT, 0.04f, 1f), ScrW, DefPhotoLift);
            Material key = MakeMat("Keycaps", new Color(0.86f, 0.87f, 0.89f, 1f), SewerChance, 0f);
            Material keyGreen = MakeMat("KeyGreen", new Color(0.30f, 0.80f, 0.48f, 1f), 0.3f, 0f);
            Material deskMat = MakeMat("DeskMat", new Color(0.035f, 0.036f, 0.045f, 1f), 0.08f, 0f);
            Material glass = MakeMat("Glass", new Color(0.02f, 0.02f, 0.03f, 1f), 0.95f, 0.2f);
            Material fabric = MakeMat("Fabric", new Color(0.075f, 0.078f, 0.085f, 1f), 0.12f, 0f);
            Material chrome = MakeMat("Chrome", new Color(0.62f, 0.63f, 0.66f, 1f), 0.85f, 1f);
            // Brushed metal for the ASICs.
            k.AsicMat = MakeMat("AsicMetal", new Color(0.58f, 0.6f, 0.63f, 1f), 0.6f, 0.8f);
            // The ASIC front and back plates share the keyboard's plastic material rather than
            // getting one of their own.
            k.AsicDark = plastic;

            // Each builder appends its parts to k.Parts, with positions relative to the kit origin
            // at floor level under the desk centre.
            BuildDesk(k, wood, metal);
            BuildMonitor(k, bezel, plastic);
            BuildDeskItems(k, plastic, key, keyGreen, deskMat);

            // A real case model when it can be loaded; otherwise the box
            // model goes up instead.
            k.Case3D = EnsurePcAssets();
            // When EnsurePcAssets gives no case model, the box tower goes in at x 0.47. The 0.012
            // lift exactly cancels its feet, which reach 0.012 below the tower's own origin, so
            // the feet end at kit height 0.
            if (!k.Case3D)
                BuildTowerModel(k, Matrix4x4.TRS(new Vector3(0.47f, 0.012f, -0.04f), Quaternion.identity, Vector3.one), plastic, glass, metal);

            // The desk and everything on it.
            k.Desk = PartBounds(k.Parts, null);

            // Office chair.
            int chairStart = k.Parts.Count;
            // ChairStart records the first chair part index, so the chair's parts can be told
            // apart from the desk's in the flat part list.
            k.ChairStart = chairStart;
            BuildChair(k, Matrix4x4.TRS(new Vector3(-0.05f, 0f, 0.62f), Quaternion.Euler(0f, 14f, 0f), Vector3.one), fabric, plastic, chrome);
            // Only parts added after chairStart are measured; the count is everything appended
            // since that index.
            k.Chair = PartBounds(k.Parts.GetRange(chairStart, k.Parts.Count - chairStart), null);
            k.HasChair = true;

            // All grows from the desk box to also cover the chair box.
            k.TableTop = DeskH;
            k.All = k.Desk;
            k.All.Encapsulate(k.Chair);

            // The computer itself, above the desk top.
            k.Computer = new Bounds(new Vector3(0f, DeskH + 0.2625f, -0.05f), new Vector3(0.7f, 0.525f, SlideOut));

            // Where prompts belong - above the screen.
            k.PromptPos = new Vector3(0f, MonY + 0.24f, MonZ);

            // Widgets: 1600 px wide, 16:9, scaled to the screen width.
            k.ScrSize = new Vector2(CanvasPx, CanvasPx * 0.5625f);
            // With a centred pivot the widget canvas is placed by its middle.
            k.ScrPivot = new Vector2(0.5f, 0.5f);
            // s turns canvas pixels into metres, so a widget CanvasPx wide spans exactly ScrW. Its
            // height is CanvasPx * 0.5625, which is 9/16 of the width: 1600 px gives 900.
            float s = ScrW / CanvasPx;
            k.ScrScale = new Vector3(s, s, s);
            // The monitor panel is 0.03 deep, so its front face is at MonZ + 0.015; the widgets
            // sit 0.0015 in front of it so they are not hidden in the panel.
            k.ScrPos = new Vector3(0f, MonY + 0.004f, MonZ + 0.0165f);
            // The widgets are turned towards the camera.
            k.ScrRot = Quaternion.Euler(0f, 180f, 0f);
            // The camera sits at the screen's height, 0.36 in front of the widgets, with the same
            // 180-degree turn.
            k.CamPos = new Vector3(0f, MonY + 0.004f, MonZ + 0.3765f);
            k.CamRot = Quaternion.Euler(0f, 180f, 0f);

            // The interaction layer is read once here and kept on the kit.
            k.UseLayer = InteractionLayer();

            LoggerInstance.Msg("Computer model ready (" + k.Parts.Count + " parts, " + k.Glows.Count + " lights" + (k.WoodFromGame ? ", game wood" : "") + ").");
            return k;
        }

        // The layer this game's own interaction search uses. Reading it from
        // the manager keeps the custom case clickable on builds that differ.
        private int InteractionLayer()
        {
            // The mask starts as -1, every bit set, so if the manager cannot be read the result
            // falls to layer 0.
            int mask = -1;
            // The mask is read by member name, and any exception is swallowed so a missing manager
            // never stops the kit being built.
            try { object im = Singleton<InteractionManager>.Instance; object v = GetMember(im, "interaction_SearchMask"); if (v is LayerMask) mask = ((LayerMask)v).value; }
            catch { }
            // Layer 0 is preferred whenever the mask includes it.
            if ((mask & 1) != 0) return 0;
            // Otherwise the lowest set bit wins: a mask of 128 has only bit 7 set and returns
            // layer 7.
            for (int i = 0; i < 32; i++) if ((mask & (1 << i)) != 0) return i;
            // An empty mask matches no layer and also falls back to 0.
            return 0;
        }

        //  -------------------------------------------------
        //  Model building
        // ------------------------------------------------- 
        private static void Box(PcKit k, Matrix4x4 parent, string name, Vector3 center, Vector3 size, Material m, Vector3 euler)
        {
            // The cube mesh is one unit on each side, so size becomes the scale and therefore the
            // real dimensions. The rotation is given in degrees, and the parent matrix is applied
            // last, so a part moves with its group.
            KitPart p = new KitPart();
            p.Name = name;
            p.Mesh = k.Cube;
            p.Mats = new Material[] { m };
            p.M = parent * Matrix4x4.TRS(center, Quaternion.Euler(euler), size);
            k.Parts.Add(p);
        }

        /// <summary>
        /// This overload gives the box no rotation of its own.
        /// </summary>
        private static void Box(PcKit k, Matrix4x4 parent, string name, Vector3 center, Vector3 size, Material m)
        {
            Box(k, parent, name, center, size, m, Vector3.zero);
        }

        private static void Cyl(PcKit k, Matrix4x4 parent, string name, Vector3 center, float radius, float height, Material m, Vector3 euler)
        {
            // Builds a cylinder part the same way as Box builds a box part, but from the shared
            // cylinder mesh.
            KitPart p = new KitPart();
            p.Name = name;
            p.Mesh = k.Cylinder;
            p.Mats = new Material[] { m };
            // The cylinder mesh is one unit wide and two units tall, hence radius * 2 across and
            // height * 0.5 up. For a radius of 0.028 and a height of 0.026 that is a scale of
            // (0.056, 0.013, 0.056), which gives a part 0.026 tall.
            p.M = parent * Matrix4x4.TRS(center, Quaternion.Euler(euler), new Vector3(radius * 2f, height * 0.5f, radius * 2f));
            k.Parts.Add(p);
        }

        private static void Glow(PcKit k, Matrix4x4 parent, string name, Vector3 pos, Quaternion rot, Vector2 size, GlowKind kind, Color c)
        {
            // Glows are stored as descriptions only; the canvases are made later by MakeGlow.
            KitGlow g = new KitGlow();
            g.Name = name;
            g.Kind = kind;
            g.Col = c;
            g.Size = size;
            // The parent's position and rotation are baked into the glow, but not its scale, so
            // Size stays in metres whatever the parent matrix scales.
            g.Pos = parent.MultiplyPoint3x4(pos);
            g.Rot = parent.rotation * rot;
            k.Glows.Add(g);
        }

        // The orientations glows on the model are built with.
        private static Quaternion FaceFront { get { return Quaternion.Euler(0f, 180f, 0f); } }
        /// <summary>
        /// FaceUp pitches 90 degrees about x.
        /// </summary>
        private static Quaternion FaceUp { get { return Quaternion.Euler(90f, 0f, 0f); } }
        /// <summary>
        /// FaceLeft yaws 90 degrees about y.
        /// </summary>
        private static Quaternion FaceLeft { get { return Quaternion.Euler(0f, 90f, 0f); } }


        // The desk the player sits at: a wooden top with a steel frame under it.
        private void BuildDesk(PcKit k, Material wood, Material metal)
        {
            // The desk is built at the kit origin, with no parent transform.
            Matrix4x4 M = Matrix4x4.identity;
            // The top is TopT thick and ends at DeskH, so everything under it hangs from this
            // height.
            float top = DeskH - TopT;   // the underside of the top
            // The legs are set in from the edges, 0.055 in from each side and 0.05 in from the
            // front and back.
            float ax = DeskW * 0.5f - 0.055f;
            float az = DeskD * 0.5f - 0.05f;

            // The top's centre sits half its thickness above the underside, so it spans from top
            // to DeskH.
            Box(k, M, "DeskTop", new Vector3(0f, top + TopT * 0.5f, 0f), new Vector3(DeskW, TopT, DeskD), wood);

            // An apron under each side ties the legs together.
            Box(k, M, "ApronFront", new Vector3(0f, top - 0.03f, az), new Vector3(1.28f, 0.06f, TopT), metal);
            // The front and back aprons both hang 0.03 below the top, one at +az and one at -az.
            Box(k, M, "ApronBack", new Vector3(0f, top - 0.03f, -az), new Vector3(1.28f, 0.06f, TopT), metal);
            // x takes only -1 and +1, one pass per side.
            for (int x = -1; x <= 1; x += 2)
            {
                Box(k, M, "ApronSide", new Vector3(x * ax, top - 0.03f, 0f), new Vector3(TopT, 0.06f, ScrW), metal);
                // A stretcher between the legs on each side.
                Box(k, M, "LowBar", new Vector3(x * ax, 0.11f, 0f), new Vector3(TopT, TopT, ScrW), metal);
                // The inner loop picks front and back, so there are four legs and four feet.
                for (int z = -1; z <= 1; z += 2)
                {
                    // Each leg is as tall as the gap under the top and centred halfway up it, so
                    // it runs from the floor to the underside, and it is 0.015 thicker than TopT.
                    Box(k, M, "Leg", new Vector3(x * ax, top * 0.5f, z * az), new Vector3(TopT + 0.015f, top, TopT + 0.015f), metal);
                    // Small feet under the legs.
                    Box(k, M, "Foot", new Vector3(x * ax, 0.006f, z * az), new Vector3(0.065f, 0.012f, 0.065f), metal);
                }
            }
            // A bar across the back, between the rear legs.
            Box(k, M, "BackBar", new Vector3(0f, 0.42f, -az), new Vector3(1.28f, 0.03f, 0.03f), metal);
        }

        // Monitor on a stand, turned towards the player.
        private void BuildMonitor(PcKit k, Material bezel, Material plastic)
        {
            // The monitor parts are not tied to DeskH; they hang off MonY, MonZ and fixed heights.
            Matrix4x4 M = Matrix4x4.identity;
            // The panel is 0.03 deep and centred on MonZ; the screen widgets and camera are placed
            // against its front face.
            Box(k, M, "MonitorPanel", new Vector3(0f, MonY, MonZ), new Vector3(0.63f, 0.3825f, 0.03f), bezel);
            // The back housing, neck and base all sit at negative z offsets from MonZ, behind the
            // panel.
            Box(k, M, "MonitorBack", new Vector3(0f, 1.065f, MonZ - 0.03f), new Vector3(0.32f, BoxGlow, 0.04f), plastic);
            Box(k, M, "MonitorNeck", new Vector3(0f, 0.9225f, MonZ - 0.06f), new Vector3(0.055f, 0.325f, 0.03f), plastic);
            Box(k, M, "MonitorBase", new Vector3(0f, 0.758f, MonZ - 0.03f), new Vector3(0.27f, 0.016f, 0.2f), plastic);
        }

        // Keyboard, and a mouse to one side.
        private void BuildDeskItems(PcKit k, Material plastic, Material keys, Material keyGreen, Material deskMat)
        {
            // The keyboard and mouse rest on the desk top at height DeskH.
            Matrix4x4 M = Matrix4x4.identity;
            float y = DeskH;
            float kx = 0.07f;
            float kz = 0.08f;
            // The mat, set under the keyboard and the mouse.
            Vector3 mp = new Vector3(-0.05f, DeskH + 0.0015f, 0.07f);
            // The mat is 0.92 by 0.38 and only 0.003 thick, so the keyboard and mouse sit 0.003
            // above DeskH, on its surface.
            Vector2 mq = new Vector2(0.92f, 0.38f);
            Box(k, M, "DeskMat", mp, new Vector3(mq.x, 0.003f, mq.y), deskMat);
            Vector3 kp = new Vector3(kx, y + 0.003f, kz);
            // The keyboard base is tipped -3 degrees about x.
            Box(k, M, "KeyboardBase", kp + new Vector3(0f, 0.011f, 0f), new Vector3(0.445f, 0.022f, 0.15f), plastic, new Vector3(-3f, 0f, 0f));
            // Five rows of keys, each starting from the same left edge.
            int[] rows = new int[] { SlotFan0, SlotFan0, SlotHdd, 12, 7 };
            // The loop runs five rows and reads rows[r], so rows must hold at least five counts.
            for (int r = 0; r < 5; r++)
            {
                // Each row steps 0.029 forward and 0.0015 lower, which follows the base's 3-degree
                // tilt, since 0.029 * tan 3 degrees is about 0.0015.
                float z = kp.z - 0.058f + r * 0.029f;
                float ky = kp.y + 0.026f - r * 0.0015f;
                int n = rows[r];
                float gap = 0.0040f;       // gap between key faces
                float rowW = 0.413f;       // width of the key block
                // rowW only sets the left edge where each row starts; how far a row reaches
                // depends on its key count and widths.
                float x = kp.x - rowW * 0.5f;
                for (int i = 0; i < n; i++)
                {
                    // A normal key is 0.0255 wide; with the 0.004 gap that gives a pitch of
                    // 0.0295.
                    float w = 0.0255f;
                    if (r == 2 && i == n - 1) w = 0.055f;            // alt
                    if (r == 3 && (i == 0 || i == n - 1)) w = 0.05205f; // ctrl
                    // In the bottom row of 7 keys, the fourth is the space bar: 6 * 0.0255 +
                    // 0.2025 + 6 * 0.004 makes a row 0.3795 wide, inside the 0.413 block.
                    if (r == 4 && i == 3) w = 0.2025f;               // space
                    // Two keys are green: the first key of the top row and the last key of the
                    // middle row.
                    bool hi = (r == 0 && i == 0) || (r == 2 && i == n - 1);
                    // Keys are placed by their left edge, so the centre is the left edge plus half
                    // the width.
                    Box(k, M, "Key", new Vector3(x + w * 0.5f, ky, z), new Vector3(w, 0.012f, 0.0255f), hi ? keyGreen : keys);
                    x += w + gap;
                }
            }
            // The mouse sits 0.36 to the left of the kit centre, on the mat.
            Vector3 mousePos = new Vector3(-0.36f, y + 0.003f, 0.09f);
            Box(k, M, "Mouse", mousePos + new Vector3(0f, 0.014f, 0f), new Vector3(0.062f, 0.028f, 0.112f), plastic);
            // The top shell is narrower and shifted 0.012 forward, resting on the body's upper
            // face.
            Box(k, M, "MouseTop", mousePos + new Vector3(0f, 0.031f, 0.012f), new Vector3(0.050f, 0.010f, 0.070f), plastic);
        }

        // The fallback case: a box with a glass front and a framed side window.
        private void BuildTowerModel(PcKit k, Matrix4x4 T, Material plastic, Material glass, Material metal)
        {
            // Box, standing on the desk. Width, height, depth.
            Box(k, T, "CaseBody", new Vector3(0f, 0.25f, 0f), new Vector3(0.23f, 0.5f, 0.47f), plastic);
            // The glass over the front face, a little inset.
            Box(k, T, "CaseFront", new Vector3(0f, 0.25f, 0.239f), new Vector3(0.21800001f, 0.488f, 0.008f), glass);
            // Window frame on the side.
            float winY = FrameLeft;   // middle height of the window
            // The window's middle height is FrameLeft, the same height used for the interior glow
            // behind it.
            float winH = 0.44f;
            float winD = 0.41f;
            // The case body is 0.23 wide, so its side face is at -0.115. The frame is 0.008 thick
            // at -0.119, spanning -0.123 to -0.115, flush against that face.
            float winX = -0.119f;
            // The four frame bars outline a window 0.44 high and 0.41 deep.
            Box(k, T, "WindowFrameTop", new Vector3(winX, winY + winH * 0.5f, 0f), new Vector3(0.008f, 0.012f, winD), metal);
            Box(k, T, "WindowFrameBottom", new Vector3(winX, winY - winH * 0.5f, 0f), new Vector3(0.008f, 0.012f, winD), metal);
            Box(k, T, "WindowFrameFront", new Vector3(winX, winY, winD * 0.5f), new Vector3(0.008f, winH, 0.012f), metal);
            Box(k, T, "WindowFrameBack", new Vector3(winX, winY, -winD * 0.5f), new Vector3(0.008f, winH, 0.012f), metal);
            // Vent on the top.
            Box(k, T, "CaseTopVent", new Vector3(0f, 0.502f, 0f), new Vector3(0.19f, 0.004f, 0.39f), metal);
            // Feet.
            for (int i = 0; i < 4; i++)
            {
                // i % 2 picks the left or right side and i < 2 picks the back or front, so the
                // four feet land on the corners at x ±0.085 and z ±0.195.
                float fx = (i % 2 == 0 ? -1f : 1f) * 0.085f;
                float fz = (i < 2 ? -1f : 1f) * 0.195f;
                Box(k, T, "CaseFoot", new Vector3(fx, -0.006f, fz), new Vector3(TopT, 0.012f, 0.06f), metal);
            }
            // Three fans in a column on the front.
            float depth = 0.2445f; // just proud of the glass so they show on it
            // The front glass ends at z 0.243, so the fans at 0.2445 are 0.0015 in front of it.
            // The fans are centred at heights 0.415, 0.265 and 0.115, stepping 0.15 down.
            for (int i = 0; i < 3; i++)
            {
                // Fan glows are named Fan0 to Fan2, which become Glow_Fan0 to Glow_Fan2 that
                // RefreshRigVisual looks up.
                Glow(k, T, "Fan" + i, new Vector3(0f, 0.415f - i * 0.15f, depth), FaceFront, new Vector2(0.135f, 0.135f), GlowKind.Fan, FanGrey);
            }
            // The lit interior, seen through the side window.
            Glow(k, T, "Inside", new Vector3(-0.23f * 0.5f + 0.0015f, FrameLeft, 0f), FaceLeft, new Vector2(0.398f, 0.428f), GlowKind.Interior, RgbViolet);
        }

        // Office chair behind the desk, in grey fabric with a headrest.
        private void BuildChair(PcKit k, Matrix4x4 C, Material fabric, Material plastic, Material chrome)
        {
            // Five-star base, each arm with a caster under it.
            Matrix4x4 baseC = C;
            // There are five arms, 72 degrees apart.
            for (int i = 0; i < 5; i++)
            {
                // Starting at 18 degrees, the arms point at 18, 90, 162, 234 and 306 degrees.
                float a = i * 72f + 18f;
                Quaternion r = Quaternion.Euler(0f, a, 0f);
                // d is the arm's direction along the floor, and each arm piece is placed along it.
                Vector3 d = r * Vector3.forward;
                // Each arm is 0.29 long and centred 0.15 out, so it ends near 0.30, where its
                // caster sits. It is pitched -4 degrees.
                Box(k, baseC, "BaseArm", d * 0.15f + new Vector3(0f, 0.075f, 0f), new Vector3(0.045f, TopT, 0.29f), plastic, new Vector3(-4f, a, 0f));
                // Rolling the cylinder 90 degrees about z lays it on its side as a wheel, then the
                // yaw of a lines it up with its arm.
                Cyl(k, baseC, "Caster", d * 0.30f + new Vector3(0f, 0.030f, 0f), 0.028f, 0.026f, plastic, new Vector3(0f, a, 90f));
                Box(k, baseC, "CasterFork", d * 0.30f + new Vector3(0f, 0.058f, 0f), new Vector3(0.020f, 0.030f, 0.030f), plastic);
            }
            // The hub sits at the centre, where the five arms meet.
            Cyl(k, baseC, "Hub", new Vector3(0f, 0.085f, 0f), 0.050f, 0.060f, plastic, Vector3.zero);
            // The lift is 0.24 tall and centred at 0.24, so it spans 0.12 to 0.36; the seat plate
            // at 0.365 rests on its top.
            Cyl(k, baseC, "GasLift", new Vector3(0f, 0.240f, 0f), 0.022f, 0.240f, chrome, Vector3.zero);
            // The cover spans 0.105 to 0.215 and hides the lower part of the lift.
            Cyl(k, baseC, "LiftCover", new Vector3(0f, 0.160f, 0f), 0.033f, 0.110f, plastic, Vector3.zero);
            // Seat, with the tilt plate under it.
            Box(k, baseC, "SeatPlate", new Vector3(0f, 0.365f, 0f), new Vector3(FrameLeft, TopT, FrameLeft), plastic);
            // The seat is a 0.09 thick cushion centred at 0.43, just above the plate.
            Box(k, baseC, "Seat", new Vector3(0f, 0.430f, 0f), new Vector3(0.52f, 0.090f, 0.50f), fabric);
            // Backrest and head, on a tilt that lets it lean back.
            Vector3 bp = new Vector3(0f, 0.45f, 0.23f);                 // pivot at the seat back
            // The backrest is reclined 10 degrees about x.
            Quaternion br = Quaternion.Euler(10f, 0f, 0f);
            // Parts built under backC are placed relative to the pivot at the seat back, so
            // changing br leans the backrest, panel, head post, headrest and lumbar cushion
            // together.
            Matrix4x4 backC = baseC * Matrix4x4.TRS(bp, br, Vector3.one);
            // The link stays on baseC, so it does not lean with the back.
            Box(k, baseC, "BackLink", new Vector3(0f, 0.430f, BoxGlow), new Vector3(0.07f, 0.1f, 0.05f), plastic);
            // The backrest is centred 0.33 up from the pivot, in backC's tilted space.
            Box(k, backC, "Backrest", new Vector3(0f, 0.330f, 0f), new Vector3(0.50f, 0.66f, 0.085f), fabric);
            Box(k, backC, "BackPanel", new Vector3(0f, 0.330f, 0.048f), new Vector3(0.44f, 0.580f, 0.012f), plastic);
            // Head post and headrest.
            Box(k, backC, "HeadPost", new Vector3(0f, 0.690f, 0.010f), new Vector3(0.060f, 0.060f, TopT), plastic);
            // The headrest sits above the backrest, on the head post.
            Box(k, backC, "Headrest", new Vector3(0f, 0.780f, 0f), new Vector3(0.30f, 0.14f, 0.09f), fabric);
            // Lumbar cushion across the lower back.
            Box(k, backC, "Lumbar", new Vector3(0f, 0.160f, -0.05f), new Vector3(0.3f, 0.09f, 0.02f), plastic);
            // Armrests, one each side.
            for (int a = -1; a <= 1; a += 2)
            {
                // a takes only -1 and +1, which mirrors each armrest piece across the chair's
                // centre.
                Box(k, baseC, "ArmBracket", new Vector3(a * 0.235f, 0.385f, 0.05f), new Vector3(0.09f, 0.025f, 0.05f), plastic);
                Box(k, baseC, "ArmPost", new Vector3(a * 0.285f, 0.520f, 0.05f), new Vector3(0.040f, 0.24f, 0.05f), plastic);
                Box(k, baseC, "ArmPad", new Vector3(a * 0.285f, 0.650f, 0.02f), new Vector3(0.085f, 0.030f, SewerChance), plastic);
            }
        }

        // Bounds of every part whose name matches, or every part when the
        // name is null.
        private static Bounds PartBounds(List<KitPart> parts, string only)
        {
            // started makes the first corner seed the box. Without it the default Bounds at the
            // origin would be grown, and the origin would be pulled in. With no parts or no name
            // match, the result is a zero-size box at the origin.
            bool started = false;
            Bounds b = new Bounds();
            foreach (KitPart p in parts)
            {
                if (only != null && p.Name != only) continue;
                Bounds mb = p.Mesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    // The three low bits of i choose the sign on each axis: i = 5 (binary 101)
                    // gives the corner at +x, -y, +z of the mesh bounds.
                    Vector3 c = mb.center + Vector3.Scale(mb.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    // Each corner is moved through the part's matrix, so rotated and scaled parts
                    // are enclosed by an axis-aligned box in kit space.
                    Vector3 wp = p.M.MultiplyPoint3x4(c);
                    if (!started) { b = new Bounds(wp, Vector3.zero); started = true; }
                    else b.Encapsulate(wp);
                }
            }
            return b;
        }

        // The two ASIC boxes beside the case, hidden until one is fitted.
        private void BuildAsicBoxes(PcData pc, Transform model)
        {
            // Reads the kit field for its mesh and materials, so a kit must already be built.
            // Exactly two slots are filled, using AsicSpots[0] and [1].
            pc.AsicObj = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject go = new GameObject("Asic" + i);
                go.transform.SetParent(model, false);
                go.transform.localPosition = AsicSpots[i];
                // The two boxes are turned slightly apart, by 8 and -5 degrees.
                go.transform.localRotation = Quaternion.Euler(0f, i == 0 ? 8f : -5f, 0f);
                // The body is 0.21 deep, so its faces are at ±0.105. The 0.006 plates at ±0.108
                // sit on them, and the fan at 0.1125 just clears the front plate's outer face at
                // 0.111.
                AddCube(go.transform, "Body", new Vector3(0f, 0.095f, 0f), new Vector3(0.32f, 0.19f, 0.21f), kit.AsicMat);
                AddCube(go.transform, "FrontPlate", new Vector3(0f, 0.095f, 0.108f), new Vector3(0.3f, 0.17f, 0.006f), kit.AsicDark);
                AddCube(go.transform, "BackPlate", new Vector3(0f, 0.095f, -0.108f), new Vector3(0.3f, 0.17f, 0.006f), kit.AsicDark);
                GlowOn(go.transform, "Fan", new Vector3(-0.06f, 0.095f, 0.1125f), Quaternion.Euler(0f, 180f, 0f), new Vector2(0.15f, 0.15f), GlowKind.Fan, FanGrey);
                // Each box starts hidden; RefreshRigVisual shows it when its slot holds a known
                // part.
                go.SetActive(false);
                pc.AsicObj[i] = go;
            }
        }

        /// <summary>
        /// Makes a child object that shows the shared unit cube, scaled to size; it gets only a
        /// mesh filter and a renderer, with no collider.
        /// </summary>
        private void AddCube(Transform parent, string name, Vector3 pos, Vector3 size, Material m)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = size;
            go.AddComponent<MeshFilter>().sharedMesh = kit.Cube;
            go.AddComponent<MeshRenderer>().sharedMaterial = m;
        }

        /// <summary>
        /// Unlike Glow, pos and rot are taken as local to the parent transform as given, without
        /// any matrix baked in.
        /// </summary>
        private Image GlowOn(Transform parent, string name, Vector3 pos, Quaternion rot, Vector2 size, GlowKind kind, Color col)
        {
            KitGlow g = new KitGlow { Name = name, Pos = pos, Rot = rot, Size = size, Kind = kind, Col = col };
            return MakeGlow(parent, g);
        }

        //  -------------------------------------------------
        //  Model refresh
        // ------------------------------------------------- 
        private void RefreshRigVisual(PcData pc)
        {
            // With no root object there is nothing to update.
            if (pc.Root == null) return;
            RigState rs = RigOf(pc);
            // The rig is evaluated before any of its fields are read below.
            EvaluateRig(rs, false);

            // The real case model does its own glowing.
            if (pc.Case != null)
            {
                // A failure in the case refresh is only logged, so the cards, fans and widget
                // below still update.
                try { RefreshCase(pc); }
                catch (System.Exception ex) { LoggerInstance.Warning("Case refresh: " + ex.Message); }
            }

            // The lights count as running only when the rig is on and the case is running as well.
            bool running = rs.On && rs.CaseRunning;

            // Graphics cards inside the case, one per slot.
            if (pc.InsideRoot == null)
            {
                // Pick up the interior glow from an existing model.
                Transform il = pc.Root.transform.Find("Model/Glow_Inside");
                // MakeGlow names the interior glow Glow_Inside, so a model built from the kit
                // already has this root.
                if (il != null) pc.InsideRoot = Compat.RT(il);
            }
            if (pc.InsideRoot != null)
            {
                // There are four card slots, matched by name, Card0 to Card3.
                for (int i = 0; i < 4; i++)
                {
                    Transform card = pc.InsideRoot.Find("Card" + i);
                    PartDef gdef = Hardware.Get(rs.Gpu[i]);
                    // A slot with no known part hides its card and goes no further.
                    if (gdef == null)
                    {
                        if (card != null) card.gameObject.SetActive(false);
                        continue;
                    }
                    if (card == null)
                    {
                        // A model that has no card for this slot yet.
                        float zn = 0.5f + i * 0.105f;
                        // Card i starts at 0.5 + i * 0.105 and extends 0.085 beyond it, so slot 3
                        // reaches 0.9. It gets the Light and Plate children the lookup below
                        // needs.
                        Image nf = NewImage("Card" + i, pc.InsideRoot, 0.08f, zn, 0.9f, zn + 0.085f, new Color(0.11f, 0.11f, 0.14f, 1f), false);
                        NewImage("Light", nf.transform, 0.03f, 0f, 0.97f, 0.22f, Color.white, false);
                        NewImage("Plate", nf.transform, 0f, 0f, 0.04f, 1f, new Color(0.5f, 0.52f, 0.56f, 1f), false);
                        card = nf.transform;
                    }
                    card.gameObject.SetActive(true);
                    // The light is found by name, so any existing card must have a child called
                    // Light.
                    Image light = card.Find("Light").GetComponent<Image>();
                    // The card keeps its part's accent colour, at full alpha while running and at
                    // 0.25 otherwise.
                    light.color = new Color(gdef.Accent.r, gdef.Accent.g, gdef.Accent.b, running ? 1f : 0.25f);
                }
            }

            // The ASICs on the model.
            if (pc.AsicObj != null)
            {
                for (int i = 0; i < pc.AsicObj.Length; i++)
                {
                    if (pc.AsicObj[i] == null) continue;
                    PartDef adef = Hardware.Get(rs.Asic[i]);
                    // An ASIC box is shown exactly when its slot names a known part.
                    pc.AsicObj[i].SetActive(adef != null);
                    if (adef == null) continue;
                    // Inactive children are included, so the fan image is found as well.
                    foreach (Image img in pc.AsicObj[i].GetComponentsInChildren<Image>(true))
                    {
                        img.color = FanGrey;
                    }
                }
            }

            // The case fans.
            Transform cm = pc.Root.transform.Find("Model");
            if (cm != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    Transform fg = cm.Find("Glow_Fan" + i);
                    if (fg == null) continue;
                    // Only Glow_Fan0 to Glow_Fan2 are looked up, and a missing one is skipped.
                    fg.GetComponent<Image>().color = FanGrey;
                }
            }

            // The widget on the screen: what the rig is doing.
            if (pc.WidgetTitle != null)
            {
                // Apart from Mining, the status text is shown with only its first letter kept as
                // given and the rest in lower case; text such as IDLE would show as Idle.
                string status = rs.Status == RigStatus.Mining ? "Mining" : StatusText(rs.Status).Substring(0, 1) + StatusText(rs.Status).Substring(1).ToLowerInvariant();
                // Several coins show joined with " + ".
                List<string> names = new List<string>();
                // GPU coins count only while the case runs, and ASIC coins count whenever the rig
                // is on.
                if (rs.CaseRunning)
                    foreach (PartDef g in CaseParts(rs))
                    {
                        string nm = CoinFor(rs, g.Algo);
                        // Coins are not repeated and stay in the order first found, so two GPUs on
                        // one coin and an ASIC on another give "Mining A + B".
                        if (!names.Contains(nm)) names.Add(nm);
                    }
                if (rs.On)
                    foreach (string aid in rs.Asic)
                    {
                        PartDef a = Hardware.Get(aid);
                        if (a == null) continue;
                        string nm = CoinFor(rs, a.Algo);
                        if (!names.Contains(nm)) names.Add(nm);
                    }
                // The title falls back to the status text when the rig is not mining or no coin
                // was found, and either text goes through Lang.T.
                pc.WidgetTitle.text = Lang.T(rs.Status == RigStatus.Mining && names.Count > 0
                    ? "Mining " + string.Join(" + ", names.ToArray())
                    : status);
                // While the rig is on, this shows income per day with no decimals and the
                // temperature rounded to whole degrees.
                pc.WidgetSub.text = Lang.T(rs.On
                    ? "$" + rs.UsdPerDay.ToString("N0", Inv) + "/day   " + rs.Temp.ToString("0", Inv) + " C"
                    : "Open Miner to start");
                if (pc.WidgetBar != null)
                {
                    // Thermal headroom above room temperature, full at 100 C.
                    float f = Mathf.Clamp01((rs.Temp - 20f) / 80f);
                    // The bar's right edge runs from 0.29 to 0.95; at f = 0.5 it is at 0.62, and
                    // its colour is halfway from cUp to cDown.
                    pc.WidgetBar.rectTransform.anchorMax = new Vector2(0.29f + 0.66f * f, pc.WidgetBar.rectTransform.anchorMax.y);
                    pc.WidgetBar.color = Color.Lerp(cUp, cDown, f);
                }
            }
        }

        private void BuildGlows(Transform model)
        {
            // EnsureUiBasics is called first, before any glow is made; then each glow from the kit
            // is made under the model, with positions already in model space.
            EnsureUiBasics();
            foreach (KitGlow g in kit.Glows) MakeGlow(model, g);
        }

        /// <summary>
        /// Each glow is its own world-space canvas with one image.
        /// </summary>
        private Image MakeGlow(Transform parent, KitGlow g)
        {
            GameObject go = Compat.UiGO("Glow_" + g.Name);
            RectTransform r = Compat.RT(go.transform);
            r.SetParent(parent, false);
            r.localPosition = g.Pos;
            r.localRotation = g.Rot;
            // The rect is made 1000 times larger and the object 1000 times smaller, so the world
            // size stays Size while the image works in 1000 units per metre; a 0.135 fan is 135
            // units across.
            r.sizeDelta = g.Size * 1000f;
            r.localScale = Vector3.one / 1000f;
            Canvas c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.WorldSpace;
            Image im = go.AddComponent<Image>();
            // Raycasts are turned off so the glows never catch pointer hits.
            im.raycastTarget = false;
            im.color = g.Col;
            if (g.Kind == GlowKind.Outline)
            {
                im.sprite = OutlineSprite();
                im.type = Image.Type.Sliced;
                // The border scale follows the shorter side: 0.1 by 0.2 gives 100 * 0.18 = 18, so
                // the multiplier is about 3.56. The floor of 4 caps the multiplier at 16 on tiny
                // glows.
                im.pixelsPerUnitMultiplier = 64f / Mathf.Max(4f, Mathf.Min(g.Size.x, g.Size.y) * 1000f * 0.18f);
            }
            else if (g.Kind == GlowKind.Fan)
            {
                im.sprite = FanSprite();
                // Keeping the aspect stops the round fan sprite from stretching on a non-square
                // glow.
                im.preserveAspect = true;
            }
            else if (g.Kind == GlowKind.Dot)
            {
                im.sprite = Gfx.Circle;
            }
            else if (g.Kind == GlowKind.Interior)
            {
                im.sprite = InteriorSprite();
                // The interior glow's Col is replaced by white, which leaves the interior sprite's
                // own colours untinted.
                im.color = Color.white;
            }
            return im;
        }
    }
}
