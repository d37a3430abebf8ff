using System;
using System.Collections.Generic;
using MelonLoader;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;

namespace CryptoMod
{
    public partial class Core : MelonMod
    {
        // ================================================================
        //  DASHBOARD
        // ================================================================
        void RefreshDash()
        {
            Coin c = coins[sel];

            // The flash fires once per price change, then lastShownPrice holds it until the next
            // one.
            if (!Mathf.Approximately(c.Price, lastShownPrice))
            {
                flashIsUp = c.Price > lastShownPrice;
                flash = 0.80f;
                lastShownPrice = c.Price;
            }

            ctIcon.color = c.Accent;
            ctLetter.text = Lang.T(c.Symbol.Substring(0, 1));
            ctName.text = Lang.T(c.Name);
            ctTicker.text = Lang.T(c.Symbol);

            // Change over the span the chart is showing.
            float first = vN > 0 && vStart < c.Pts.Count ? c.Pts[vStart] : c.Price;
            // The end index is clamped to the newest point. With vStart 100, vN 60 and 150 points,
            // it reads index 149, not 159.
            float last  = vN > 0 ? c.Pts[Mathf.Clamp(vStart + vN - 1, 0, c.Pts.Count - 1)] : c.Price;
            // Percent change across the view: first 50, last 55 gives +10%. A first price of 0
            // shows 0% instead of dividing by zero.
            float chg = first > 0f ? (last - first) / first * 100f : 0f;
            string[] rangeNames = { "1h", "24h", "7d", "all" };
            // Any rangeSel outside 0..3 is labelled "view".
            string rangeNow = rangeSel >= 0 && rangeSel < 4 ? rangeNames[rangeSel] : "view";
            ctPrice.text = Lang.T(Mon(FmtPrice(c.Price)) + "  <size=" + RichSize(2.4f) + "><b><color=" + Hex(chg >= 0f ? cUp : cDown) + ">" + Pct(chg, "0.00") + "</color></b> <color=" + Hex(cDim) + ">" + rangeNow + "</color></size>");
            ctStarImg.color = IsFav(c.Symbol) ? cGold : cDim;

            for (int r = 0; r < 4; r++) rangeImg[r].color = r == rangeSel ? cAccent : cPanel2;
            styleImg[0].color = !candleMode ? cToggleOn : new Color(0f, 0f, 0f, 0f);
            styleImg[1].color = candleMode ? cToggleOn : new Color(0f, 0f, 0f, 0f);
            // The live button shows only when the chart is scrolled away from the newest point.
            liveImg.gameObject.SetActive(viewOffset != 0);
            sideBuyImg.color = buyMode ? cToggleOn : new Color(0f, 0f, 0f, 0f);
            sideSellImg.color = !buyMode ? cToggleOn : new Color(0f, 0f, 0f, 0f);

            // High and low of the last 24h.
            modeOwnLabel.text = Lang.T(c.Symbol.Length <= 5 ? c.Symbol : "Mine");
            float hi = float.MinValue, lo = float.MaxValue;
            // 1440 = 24 * 60 points, the last day at one point per game minute. With no points,
            // seenPts is 0 and hi/lo keep their start values.
            int seenPts = Mathf.Min(Pts24H, c.Pts.Count);
            for (int k = c.Pts.Count - seenPts; k < c.Pts.Count; k++)
            {
                float p = c.Pts[k];
                if (p > hi) hi = p;
                if (p < lo) lo = p;
            }
            float c1 = c.ChangePct(Pts1H), c7 = c.ChangePct(Pts7D);
            System.Func<string, string, Color, string> stat =
                (k, v, col) => "<color=" + Hex(cDim) + ">" + k + "</color> <b><color=" + Hex(col) + ">" + v + "</color></b>";
            // High and low are shown only when points were read, since otherwise hi/lo are still
            // float.MinValue/MaxValue.
            cStats.text = Lang.T((seenPts > 0 ? stat("24h high", Mon(FmtPrice(hi)), cText) + "      "
                                              + stat("24h low", Mon(FmtPrice(lo)), cText) + "      " : "")
                + stat("1h", Pct(c1, "0.0"), c1 >= 0f ? cUp : cDown) + "      "
                + stat("7d", Pct(c7, "0.0"), c7 >= 0f ? cUp : cDown));

            float bal = GetBalance();
            float cost = Round2(qty * c.Price);

            ownedTxt.text = Lang.T(FmtQty(c.Owned) + " " + c.Symbol);
            balTxt.text = Lang.T(Mon(bal.ToString("N2", Inv)));
            totalTxt.text = Lang.T(c.Symbol + "  =  " + Mon(cost.ToString("N2", Inv)));

            // Costs up to 0.004 over the balance count as affordable, so a cost that shows as the
            // balance in cents is not refused.
            bool cantBuy = cost > bal + 0.004f;
            // A holding is sellable when qty is within 0.001% of Owned, plus 1e-12, so retyping a
            // rounded display of the holding still sells. With Owned 2.0, qty up to 2.00002
            // passes.
            bool cantSell = qty > c.Owned * (1f + 1e-5f) + 1e-12f;

            if (qty <= 0f) actionLabel.text = Lang.T("Type an amount, then press Buy or Sell");
            else if (cantBuy && cantSell) actionLabel.text = Lang.T("<color=" + Hex(cDown) + ">Not enough card money</color>");
            else if (cantBuy) actionLabel.text = Lang.T("<color=" + Hex(cDown) + ">Not enough card money to buy</color>  ·  sell gives " + Mon(cost.ToString("N2", Inv)));
            else actionLabel.text = Lang.T("Buy costs <b><color=#FFFFFF>" + Mon(cost.ToString("N2", Inv)) + "</color></b>" + (cantSell ? "" : "  ·  sell gives <b><color=#FFFFFF>" + Mon(cost.ToString("N2", Inv)) + "</color></b>"));

            // "Your coin" panel: what your holding is worth and how it compares
            // with what you paid.
            if (c.Owned > 0f)
            {
                // Example: 2 coins at 30 are worth 60. With 50 invested, gain is +10, or +20%.
                float worth = c.Owned * c.Price;
                float gain = worth - c.Invested;
                // The percent is left out when Invested is near zero, to keep from dividing by it.
                cWorth.text = Lang.T("Your " + c.Symbol + " is worth <b><color=#FFFFFF>" + Mon(worth.ToString("N2", Inv)) + "</color></b>\n<color=" + Hex(gain >= 0f ? cUp : cDown) + ">"
                    + SignedMoney(gain) + (c.Invested > 0.0001f ? "  (" + Pct(gain / c.Invested * 100f, "0.0") + ")" : "") + "</color>  since you bought");
            }
            else cWorth.text = Lang.T("Prices move every in-game minute.");
        }

        // "SELL ALL": the first click arms the button, a second click on the
        // same row sells the whole holding.
        void SellAllRow(int slot)
        {
            int row = portScroll + slot;
            if (row < 0 || row >= portOrder.Count) return;
            int coin = portOrder[row];

            // A click on a different coin, or once sellAllArm has dropped to zero, re-arms instead
            // of selling.
            if (sellAllArm <= 0f || sellAllCoin != coin)
            {
                sellAllCoin = coin;
                sellAllArm = 3f;
                forceRefresh = true;     // turns the button red / back to normal
            }
            else
            {
                // The arm is cleared before the trade, so a failed trade does not leave the row
                // armed.
                sellAllArm = 0f;
                sellAllCoin = -1;
                Coin c = coins[coin];
                // The whole holding is sold.
                if (ExecuteTrade(c, c.Owned, false) && portSel == coin)
                {
                    // The portfolio selection is cleared only when the trade succeeded and the
                    // sold coin was the one selected.
                    portSel = -1;
                    pSellQty = 0f;
                    pSellField.SetTextWithoutNotify("");
                }
            }
        }

        // -----------------------------------------------------------------
        //  SETTINGS MORE — phone-only options
        // -----------------------------------------------------------------
        static bool CurSuffix { get { return curIdx == 3; } }   // kr goes after the number, the rest before

        /// <summary>
        /// With CurSuffix the sign follows after a space ("12.50 kr"); otherwise it is prefixed
        /// with no space.
        /// </summary>
        static string Mon(string amount)   // the chosen money sign, before or after the amount
        {
            return CurSuffix ? amount + " " + CurSigns[curIdx] : CurSigns[curIdx] + amount;
        }

        void BuildSettingRow(Transform ps, string key, float y0, float y1, string title, string desc,
                             string[] opts, Image[] imgs, System.Action<int> pick)
        {
            Image bg = NewPanel(key, ps, 0.012f, y0, 0.988f, y1, cPanel2);
            NewText("T", bg.transform, 0.030f, 0.08f, 0.58f, 0.52f, title, 2.6f, cText, TextAnchor.MiddleLeft, true);
            NewText("D", bg.transform, 0.030f, 0.52f, 0.58f, 0.92f, desc, 1.9f, cDim, TextAnchor.MiddleLeft, false);
            // The option buttons share 0.345 of the row from x 0.62: four options get 0.08625
            // each, two get 0.1725, each less a 0.008 gap.
            float bw = 0.345f / opts.Length;
            for (int i = 0; i < opts.Length; i++)
            {
                // The loop variable is copied because a lambda in a for loop would otherwise
                // capture the shared i, and every button would pick opts.Length.
                int idx = i;
                float x0 = 0.62f + i * bw;
                Button b = NewBtn(key + i, bg.transform, x0, 0.22f, x0 + bw - 0.008f, 0.78f, cPanel, opts[i], 2f, cText,
                                  () => { pick(idx); SaveSettings(); forceRefresh = true; sparkDirty = true; }, 0.85f);
                // imgs must have at least opts.Length slots.
                imgs[i] = b.image;
            }
        }

        void BuildMoreSettings(Transform ps)
        {
            BuildSettingRow(ps, "SCur", 0.210f, 0.320f, "Money sign", "Only the sign changes, not the amount",
                            new[] { "$", CurSigns[1], CurSigns[2], CurSigns[3] }, setCurImg, i => curIdx = i);
            // alertedAt is cleared so that favourites may alert again at once under the new
            // threshold.
            BuildSettingRow(ps, "SAlert", 0.328f, 0.438f, "Price alerts", "Phone message when a favourite moves this much in 24h",
                            new[] { "OFF", "5%", "10%", "20%" }, setAlertImg, i => { alertIdx = i; alertedAt.Clear(); });
            BuildSettingRow(ps, "SHome", 0.446f, 0.556f, "Home list", "What the list on the Home screen shows",
                            new[] { "FAVOURITES", "MY COINS" }, setHomeImg, i => homeMine = i == 1);
            // The choice is only queued here. ApplyPendingLanguage destroys the phone app root,
            // which holds this very button.
            BuildSettingRow(ps, "SLang", 0.564f, 0.674f, "Language", "Text of the whole mod: phone, computer, Byte",
                            new[] { "ENGLISH", "ESPAÑOL" }, setLangImg, i => pendingLang = i);
        }

        void RefreshMoreSettings()
        {
            // Fixed at 4, matching the four currency and four alert options.
            for (int i = 0; i < 4; i++) setCurImg[i].color = i == curIdx ? cAccent : cPanel;
            for (int i = 0; i < 4; i++) setAlertImg[i].color = i == alertIdx ? cAccent : cPanel;
            setHomeImg[0].color = !homeMine ? cAccent : cPanel;
            setHomeImg[1].color = homeMine ? cAccent : cPanel;
            setLangImg[0].color = !Lang.Es ? cAccent : cPanel;
            setLangImg[1].color = Lang.Es ? cAccent : cPanel;
        }

        // -----------------------------------------------------------------
        //  LANGUAGE SWITCH
        // -----------------------------------------------------------------
        // Every UI the mod has is a tree of Unity objects: it does not know a
        // language exists once the labels are set. A phone app, a computer and
        // the Byte shop each cache their own parts, so this switch has to
        // rebuild those caches, not just repaint text that is already on
        // screen. The text itself everywhere goes through Lang.T.
        //
        // It is applied later, never from the button's own click in the
        // middle of the phone's layout.
        void ApplyPendingLanguage()
        {
            if (pendingLang < 0) return;
            bool es = pendingLang == 1;
            // The queue is emptied before the compare, so picking the language already in use is
            // consumed and does nothing.
            pendingLang = -1;
            if (es == Lang.Es) return;

            // The choice is saved before the rebuild steps, so it is kept even if one of them
            // throws.
            Lang.Set(es); SaveSettings();
            LoggerInstance.Msg("Language: " + (es ? "Spanish" : "English") + ".");

            // Each step is independent: a failure in one must not stop the rest.
            try { RefreshItemTexts(); }
            catch (Exception e) { LoggerInstance.Warning("Language (items): " + e.Message); }
            try { RebuildPcScreens(); }
            catch (Exception e) { LoggerInstance.Warning("Language (computers): " + e.Message); }
            // Failures here are dropped without a log.
            try { ResetHintTexts(); } catch { }
            try { ByteLanguageChanged(); }
            catch (Exception e) { LoggerInstance.Warning("Language (Byte): " + e.Message); }

            // Captured before SetAppOpen(false) changes isOpen.
            bool wasOpen = isOpen;
            try
            {
                if (isOpen) SetAppOpen(false);
                if (appRoot != null) UnityEngine.Object.Destroy(appRoot);
                appRoot = null; rootRT = null;
                // Marks the phone UI as not built, since its labels were set in the old language.
                uiBuilt = false;
                // Reopens on page 4, where the language row sits.
                if (wasOpen) { SetAppOpen(true); ShowPage(PSet); }
            }
            catch (Exception e) { LoggerInstance.Warning("Language (phone app): " + e.Message); }
        }


        // Every 10 game minutes, each favourite that has moved at least the
        // chosen rate within the last 24 hours sends one phone message, then
        // stays quiet about it until 24 hours of game time have passed.
        void CheckPriceAlerts()
        {
            // This runs only with alerts on, a session loaded, and the game minute a multiple of
            // 10.
            if (alertIdx <= 0 || !sessionLoaded || (totalGameMin % 10) != 0) return;
            float need = AlertSteps[Mathf.Clamp(alertIdx, 0, AlertSteps.Length - 1)];

            foreach (Coin c in coins)
            {
                // Alerts wait for 720 points of history, so a coin with little data cannot report
                // a daily move.
                if (!IsFav(c.Symbol) || c.Pts.Count < 720) continue;
                float chg = c.ChangePct(Pts24H);
                if (Mathf.Abs(chg) < need) continue;
                long done;
                // Cooldown example: alerted at minute 600, now 2000 gives 1400 < 1440, so it is
                // skipped.
                if (alertedAt.TryGetValue(c.Symbol, out done) && totalGameMin - done < 24 * 60) continue;
                alertedAt[c.Symbol] = totalGameMin;     // remembered even if the notification call fails
                string title = c.Symbol + (chg >= 0f ? " up " : " down ") + Mathf.Abs(chg).ToString("0.0", Inv) + "% today";
                string body = c.Name + " is now " + Mon(FmtPrice(c.Price));
                try
                {
                    Il2CppScheduleOne.DevUtilities.Singleton<NotificationsManager>.Instance.SendNotification(
                        Lang.T(title), Lang.T(body), iconSprite, 5f, true);
                }
                catch (System.Exception e) { LoggerInstance.Warning("Price alert failed: " + e.Message); }
            }
        }

        // -----------------------------------------------------------------
        //  NAV PAGES — which page each nav button opens
        // -----------------------------------------------------------------

        void ShowPage(int p)
        {
            // Reopening the current page keeps the back target; page < 0 is never stored.
            if (p != page && page >= 0) prevPage = page;    // what the back arrow returns to
            page = p;  newsOpen = false;

            // HOME (5) shows no header title.
            pageHome.SetActive(p == PHome);
            pageDash.SetActive(p == PDash);
            pageMarket.SetActive(p == PMarket);
            pagePort.SetActive(p == PPort);
            pageHist.SetActive(p == PHist);
            pageSet.SetActive(p == PSet);

            bool hdr = p == PMarket || p == PPort || p == PHist || p == PSet;
            hdrTitle.gameObject.SetActive(hdr);
            // PageNames is indexed for every page, including 0 and 5, whose title is then hidden.
            hdrTitle.text = Lang.T(PageNames[p]);
            searchBox.SetActive(p == 1);
            favBtnGo.SetActive(p == 1);

            // Nav icons + labels: only a page that a NAV BUTTON points at gets
            // the highlight.
            for (int i = 0; i < 5; i++)
            {
                // Only a page listed in navPages lights a button. Slots without a label are
                // skipped.
                bool on = navPages[i] == p;
                if (navLabel[i] == null) continue;
                navIcon[i].color = on ? cText : cNavDim;
                navLabel[i].color = on ? cText : cNavDim;
            }

            forceRefresh = true;
            chartDirty = true; sparkDirty = true;
            // chartFade is reset to 1 on every page change.
            chartFade = 1f;
        }

        /// <summary>The whole shop catalogue: every registered part plus the starter computer.</summary>
        List<ShopItem> ShopItems()
        {
            List<ShopItem> list = new List<ShopItem>();
            list.Add(new ShopItem { Id = PcItemId, Name = PcItemName, Sub = "Desk, monitor, chair, empty case + stock parts to build it",
                                    Tier = 0, Price = PcItemPrice, Icon = PackageIcon(PcItemId, null), Tab = 1 });
            foreach (PartDef d in Hardware.All)
            {
                // Parts with tier 0 or below are not sold.
                if (d.Tier <= 0) continue;
                // Part kinds without their own tab fall into tab 10.
                int tab = d.Kind == PartKind.GPU ? 2 : d.Kind == PartKind.CPU ? 3 : d.Kind == PartKind.Board ? 4 :
                          d.Kind == PartKind.RAM ? 5 : (d.Kind == PartKind.SSD || d.Kind == PartKind.HDD) ? 6 :
                          d.Kind == PartKind.PSU ? 7 : d.Kind == PartKind.Cooler ? 8 : d.Kind == PartKind.Fan ? 9 : 10;
                list.Add(new ShopItem {
                    Id = d.Id, Name = d.Name,
                    Sub = Hardware.KindName(d.Kind) + "  -  tier " + d.Tier + " of 5  -  " + PartSpec(d),
                    Tier = d.Tier, Price = d.Price, Icon = PackageIcon(d), Tab = tab });
            }
            return list;
        }

        ShopItem ShopFind(string id)
        {
            // The whole catalogue is rebuilt on every lookup; null means no such id.
            foreach (ShopItem it in ShopItems()) if (it.Id == id) return it;
            return null;
        }

        // -----------------------------------------------------------------
        //  BYTE'S SHOP
        // -----------------------------------------------------------------
        /// <summary>
        /// Opens Byte's shop on its own overlay canvas and locks the player:
        /// through the game's shop state when there is one, by hand otherwise.
        /// </summary>
        void OpenByteShop()
        {
            // The shop does not open while already open, while a computer is in use, or while
            // placing.
            if (shopOpen || usingPc != null || placing) return;
            EnsureStates();
            EnsureUiBasics();
            PlayerCamera cam = PlayerSingleton<PlayerCamera>.InstanceExists ? PlayerSingleton<PlayerCamera>.Instance : null;
            // Returning here happens before shopOpen is set, so no canvas is left behind.
            if (cam == null) return;
            if (isOpen) { try { SetAppOpen(false); } catch { } }

            shopOpen = true;
            shopWarn = "";
            shopInfo = "";
            shopPage = 0;

            // Our own overlay canvas, scaled from 1920x1080.
            shopCanvas = new GameObject(ShopUiName);
            Canvas canvas = shopCanvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 60;
            CanvasScaler scaler = shopCanvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            shopCanvas.AddComponent<GraphicRaycaster>();
            RectTransform root = Compat.RT(shopCanvas.transform);

            // Panel.
            ShopUi(() =>
            {
                shopPanel = NewRT("Panel", root, 0f, 0f, 1f, 1f);
            });
            ShopRebuild();

            // Registered under ShopUiName; CloseByteShop removes the same name.
            cam.AddActiveUIElement(ShopUiName);
            // The game's shop state locks the player when we can reach it;
            // otherwise the cursor, the camera and the walking are locked by hand.
            bool locked = false;
            if (shopState != null)
            {
                // locked stays false when the push throws, which sends the open down the by-hand
                // path.
                try { shopState.PushToDefaultParent(); locked = true; }
                catch (Exception e) { LoggerInstance.Warning("Could not enter the shop state: " + e.Message); }
            }
            if (!locked)
            {
                // Clearing shopState tells CloseByteShop to free the cursor, camera and walking by
                // hand.
                shopState = null;
                try
                {
                    cam.FreeMouse(true);
                    cam.SetCanLook(false);
                    PlayerSingleton<PlayerMovement>.Instance.CanMove = false;
                }
                catch { }
            }
        }

        /// <summary>Called when the shop state ends.</summary>
        void OnShopStateRemoved()
        {
            CloseByteShop();
        }

        /// <summary>
        /// Leaves the shop exactly the way Escape does: through the state, so
        /// the cursor, the camera and the walking are freed by the game's own
        /// exit and NO second system fights over them.
        /// </summary>
        void LeaveByteShop()
        {
            if (!shopOpen) return;
            if (shopState != null)
            {
                // Ends the state, which frees the player through the game's own exit.
                try { if (shopState.IsActive) shopState.PopFromDefaultParent(); else shopState.RemoveFromDefaultParent(); }
                catch { }
            }
            if (shopOpen) CloseByteShop();   // the state is already gone, so this only does the cleanup
        }

        void CloseByteShop()
        {
            if (!shopOpen) return;
            // The flag is cleared first so that a second call returns at once. Popping the shop
            // state in LeaveByteShop reaches OnShopStateRemoved, which calls this method again.
            shopOpen = false;
            if (shopCanvas != null) UnityEngine.Object.Destroy(shopCanvas);
            shopCanvas = null; shopPanel = null; shopHover = null;
            try
            {
                PlayerCamera cam = PlayerSingleton<PlayerCamera>.InstanceExists ? PlayerSingleton<PlayerCamera>.Instance : null;
                if (cam != null)
                {
                    cam.RemoveActiveUIElement(ShopUiName);
                    // Without a shop state, the player is freed here by hand.
                    if (shopState == null)
                    {
                        cam.LockMouse(true);
                        cam.SetCanLook(true);
                        PlayerSingleton<PlayerMovement>.Instance.CanMove = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>Builds shop parts at a fixed scale, whatever the Interface setting says.</summary>
        void ShopUi(System.Action build)
        {
            // The globals are restored in finally, so a throwing build cannot leave the phone's
            // scale changed. cornerMult becomes 10 / 15.12, about 0.661.
            float oldU = U, oldMul = cornerMult, oldB = borderW;
            U = 15f; cornerMult = 10f / 15.120001f; borderW = 2f;
            try { build(); }
            finally { U = oldU; cornerMult = oldMul; borderW = oldB; }
        }

        static float CashBalance()
        {
            // Returns 0 when there is no money manager or reading it throws.
            try { return NetworkSingleton<MoneyManager>.InstanceExists ? NetworkSingleton<MoneyManager>.Instance.cashBalance : 0f; }
            catch { return 0f; }
        }

        void ShopRebuild()
        {
            if (shopPanel == null) return;
            shopHover = null;
            // Destroy takes effect at the end of the frame, so the old children still exist while
            // ShopBuild adds the new ones.
            for (int i = shopPanel.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(shopPanel.GetChild(i).gameObject);
            ShopUi(ShopBuild);
            // The shop's text is built through NewText, so it is passed to the
            // shrink guard here, once per rebuild.
            LetTextShrink(shopPanel);
        }

        /// <summary>Red brick, with a dark mortar grid, as one tiny texture.</summary>
        static Texture2D BrickTex()
        {
            // Built once and then reused for every later call.
            if (brickTex != null) return brickTex;
            brickTex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            brickTex.wrapMode = TextureWrapMode.Repeat; brickTex.filterMode = FilterMode.Point;
            Color a = HexColor("#3a2a26"), b = HexColor("#2e211e"), mortar = HexColor("#1e1512");
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // Every 8th row is a horizontal mortar line.
                    bool rowJoint = y % 8 == 0;
                    // Bricks are 16 by 8 px, and every other course shifts its vertical joints by
                    // 8 px, staggering them.
                    bool vertJoint = (y / 8) % 2 == 0 ? x % 16 == 0 : (x + 8) % 16 == 0;
                    float n = (Hash(x, y)) * 0.08f;
                    Color c = rowJoint || vertJoint ? mortar : ((x / 16 + y / 8) % 2 == 0 ? a : b);
                    brickTex.SetPixel(x, y, new Color(c.r + n, c.g + n, c.b + n, 1f));
                }
            brickTex.Apply();
            return brickTex;
        }

        /// <summary>Soft round blob used as the sticker's drop shadow (UV-radius based).</summary>
        static Texture2D ShadowTex()
        {
            if (shadowTex != null) return shadowTex;
            shadowTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            shadowTex.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Pixel centres are mapped to -1..1; x = 0 gives dx of -0.984.
                    float dx = ((x + 0.5f) / 64f) * 2f - 1f, dy = ((y + 0.5f) / 64f) * 2f - 1f;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);                    // 0 centre .. 1 edge
                    // Alpha runs from 1 at the centre to 0 at d ≥ 1, so the corners (d > 1) are
                    // fully clear.
                    shadowTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.SmoothStep(1f, 0f, Mathf.Clamp01(d))));
                }
            shadowTex.Apply();
            return shadowTex;
        }

        /// <summary>Dark wood-bench planks, for the shop's left wall.</summary>
        static Texture2D PlankTex()
        {
            if (plankTex != null) return plankTex;
            plankTex = new Texture2D(64, 8, TextureFormat.RGBA32, false);
            plankTex.wrapMode = TextureWrapMode.Repeat; plankTex.filterMode = FilterMode.Bilinear;
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Dark joint at the left edge, faint grain across the board.
                    Color c = x < 2 ? HexColor("#2a1a0e")
                        : Color.Lerp(HexColor("#4a3220"), HexColor("#3e2a19"), Hash(x / 4, 3) * 0.60f + (x % 7) * 0.02f);
                    plankTex.SetPixel(x, y, c);
                }
            plankTex.Apply();
            return plankTex;
        }

        /// <summary>
        /// Shows/moves the info panel beside the hovered item, inside the shop
        /// canvas. `show` false hides it.
        /// </summary>
        void ShopHover(ShopItem it, RectTransform box, bool show)
        {
            if (shopHover == null) return;
            if (!show) { shopHover.gameObject.SetActive(false); return; }

            PartDef pd = Hardware.Get(it.Id);
            shopHoverName.text = Lang.T(it.Name);
            shopHoverSpec.text = Lang.T(pd != null ? PartSpec(pd) : it.Sub);
            // Old stars are removed before the hovered item's tier is drawn.
            for (int c = shopHoverStars.childCount - 1; c >= 0; c--)
                UnityEngine.Object.Destroy(shopHoverStars.GetChild(c).gameObject);
            ShopUi(() => TierStars(shopHoverStars, 0f, DefPhotoLift, 1f, 0.90f, it.Tier));

            // Beside the item: to its left when it sits on the right half, else
            // to its right; the top just above the item, kept inside the canvas.
            Vector2 bmin = box.anchorMin, bmax = box.anchorMax;
            // Example: an item spanning 0.6..0.7 sits on the right, so the panel starts at 0.6 -
            // 0.2 - 0.005 = 0.395.
            bool rightSide = bmax.x > 0.50f;
            float pw = 0.200f, ph = 0.165f;
            float x0 = rightSide ? bmin.x - pw - 0.005f : bmax.x + 0.005f;
            // The top is capped at 0.97 to keep the panel inside the canvas.
            float y0 = Mathf.Min(0.97f, bmax.y + 0.020f);
            shopHover.anchorMin = new Vector2(x0, y0 - ph);
            shopHover.anchorMax = new Vector2(x0 + pw, y0);
            shopHover.gameObject.SetActive(true);
            // Set as the last sibling so it draws over the shelves.
            shopHover.SetAsLastSibling();
        }

        static void OnHover(GameObject go, System.Action enter, System.Action exit)
        {
            // Each call adds another EventTrigger to the object.
            EventTrigger et = go.AddComponent<EventTrigger>();
            var enterEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enterEntry.callback.AddListener(Compat.UA<BaseEventData>(_ => enter()));
            var exitEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exitEntry.callback.AddListener(Compat.UA<BaseEventData>(_ => exit()));
            et.triggers.Add(enterEntry);
            et.triggers.Add(exitEntry);
        }
    }
}
