/*
 * Builds the mining app inside a PC window and wires up its live refresh. It groups the rig's
 * installed parts into up to four groups: all GPUs together, then the CPU, then each ASIC slot. It
 * draws one monitor per group, an LED panel, a power lever and three lamps. The per-monitor update
 * closures and the LED and lamp logic run inside pc.WinRefresh, which reads the same RigState r
 * captured at build time. The lever and the coin-switch buttons change r and then call ReopenApp,
 * which rebuilds the UI from the new state.
 */
using HarmonyLib;
using MelonLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryptoMod
{
    public partial class Core:MelonMod
    {
        void BuildMinerApp(PcData pc)
        {
            // Every closure below captures this one RigState, so the buttons and the refresh act
            // on it directly.
            RigState r=RigOf(pc);
            Transform b=pc.WinContent; pc.WinBg.color=Color.black;

            // dark gradient backdrop
            NewRaw("Bg",b,0,0,1,1,GradTex(HexColor("#1c1f24"),HexColor("#0e1013"),false),Color.white);

            // Group order is fixed as gpu, cpu, asic0, asic1. Ids that Hardware.Get cannot resolve
            // are skipped, and a key with no valid part adds no group.
            List<List<PartDef>> groups=new List<List<PartDef>>();
            foreach(string key in new[]{"gpu","cpu","asic0","asic1"})
            {
                List<PartDef> g=new List<PartDef>();
                if(key=="gpu") foreach(string id in r.Gpu) { PartDef d=Hardware.Get(id); if(d!=null) g.Add(d); }
                else if(key=="cpu") { PartDef d=Hardware.Get(r.Cpu); if(d!=null) g.Add(d); }
                else { PartDef d=Hardware.Get(r.Asic[key=="asic0"?0:1]); if(d!=null) g.Add(d); }
                // Empty groups are dropped, so the monitor count equals the number of part kinds
                // actually present.
                if(g.Count>0) groups.Add(g);
            }
            // one monitor per part group, packed left to right
            List<Action> monRefresh=new List<Action>();
            // At least one monitor is laid out even with no groups, so there is a screen to hold
            // the "nothing can mine" message.
            int n=Mathf.Max(1,groups.Count);
            // The 0.93 width is split evenly after the gaps. With three groups, mw = (0.93 - 0.04)
            // / 3 ≈ 0.297.
            float gap=0.020f,mw=(0.93f-gap*(n-1))/n;
            for(int k=0;k<n;k++)
            {
                float mx0=TopT+k*(mw+gap);
                Transform monT=NewImage("Mon"+k,b,mx0,TopT,mx0+mw,0.33f,HexColor("#2a2c30"),true).transform;
                // with nothing that can mine, the screen says so
                RawImage screen=NewRaw("Scr",monT,TopT,0.06f,0.965f,0.94f,GradTex(HexColor("#0d2a12"),HexColor("#04100a"),true),Color.white);
                Transform sc=screen.transform;
                if(groups.Count==0)
                {
                    MonoText("None",sc,0.05f,DefPhotoLift,0.95f,0.9f,"NOTHING CAN MINE\n\ninstall a processor, graphics card or ASIC miner (Hardware app / build mode)",2.2f,tGreen,TextAnchor.MiddleCenter,true);
                    // The break ends the loop after the single message monitor, before groups[k]
                    // would be read from an empty list.
                    Scanlines(sc,60f); break;
                }
                // The first part is the group's representative for icon, name and algorithm. Hash
                // adds each part's Hash times its PartMult.
                List<PartDef> grp=groups[k]; PartDef rep=grp[0]; float hash=0; foreach(PartDef d in grp) hash+=d.Hash*PartMult(r,d);
                // ASIC groups are not gated by the case, so they ignore CaseRunning and Throttle
                // in the refresh below.
                bool caseGroup=rep.Kind!=PartKind.ASIC;
                NewIcon("Pic",sc,0.62f,0.05f,0.97f,0.42f,Hardware.Icon(rep),new Color(1,1,1,0.92f));
                string title = rep.Kind==PartKind.GPU ? grp.Count+" x GRAPHICS CARD"+(grp.Count>1?"S":"") : rep.Name.ToUpperInvariant();
                MonoText("T",sc,0.05f,0.04f,0.62f,0.20f,title,2.2f,tGreen,TextAnchor.MiddleLeft,true);
                MonoText("H",sc,0.05f,0.20f,0.62f,0.33f,Hardware.FmtHash(hash,rep.Algo)+"  "+Hardware.AlgoName(rep.Algo),1.8f,tGreenDim,TextAnchor.MiddleLeft,false);
                string sym=CoinFor(r,rep.Algo);
                MonoText("C",sc,0.05f,0.33f,0.40f,0.47f,"coin: "+sym,1.9f,tGreen,TextAnchor.MiddleLeft,false);
                string[] alts=Hardware.AlgoCoins(rep.Algo);
                if(alts.Length>1)
                {
                    // Cycles to the next coin for this algorithm. If sym is at index 2 of three,
                    // (2+1)%3 gives 0. If sym is absent, IndexOf returns -1 and the first coin is
                    // chosen.
                    Algo alg=rep.Algo;  string nxt=alts[(Array.IndexOf(alts,sym)+1)%alts.Length];
                    Frame("SwF",sc,0.40f,0.34f,0.80f,0.46f,tGreen,1.5f);
                    // Only Sha256 writes ShaCoin; any other algorithm writes ScryptCoin. alg and
                    // nxt are declared inside the loop, so each button keeps its own values.
                    HitBtn("Sw",sc,0.40f,0.34f,0.80f,0.46f,new Color(0.224f,1,0.416f,0.30f),()=>{ if(alg==Algo.Sha256)r.ShaCoin=nxt; else r.ScryptCoin=nxt; ReopenApp(pc,"Now mining "+nxt+" with "+Hardware.AlgoName(alg)+"."); });
                    MonoText("SwL",sc,0.40f,0.34f,0.80f,0.46f,"SWITCH > "+nxt,1.8f,tGreen,TextAnchor.MiddleCenter,true);
                }
                UnityEngine.UI.Text earn=MonoText("E",sc,0.05f,0.55f,0.95f,0.85f,"",4.2f,tAmber,TextAnchor.MiddleLeft,true);
                UnityEngine.UI.Text perCoin=MonoText("PC",sc,0.05f,0.84f,0.95f,0.97f,"",1.8f,tGreenDim,TextAnchor.MiddleLeft,false);
                Scanlines(sc,60f);
                // Registered here but only run from WinRefresh, so the figures update without
                // rebuilding the monitor.
                monRefresh.Add(()=>{
                    float usd=0,coinsDay=0;
                    foreach(PartDef d in grp)
                    {
                        usd+=PartUsdPerDay(r,d);
                        // A coin that IndexOf cannot find returns a negative index and adds
                        // nothing to the coin count.
                        int ci=IndexOf(CoinFor(r,d.Algo));
                        if(ci>=0)
                            coinsDay+=d.EarnPerDay*PartMult(r,d)/Mathf.Max(1e-9f,RefPrice(coins[ci]));
                    }
                    // CPU and GPU groups also need the case running. ASIC groups need only the rig
                    // switched on.
                    bool runs=r.On && (!caseGroup || r.CaseRunning);
                    float s=caseGroup ? r.Throttle : 1f;
                    // When not running, the full unscaled value is shown and marked as an
                    // estimate. When running, it is scaled by the throttle.
                    earn.text=Lang.T((runs?"":"est. ")+Money(usd*(runs?s:1))+"/day");
                    earn.color=runs?tAmber:new Color(1,0.69f,0.19f,0.5f);
                    perCoin.text=Lang.T(FmtQty(coinsDay*(runs?s:1))+" "+sym+" a day"+(runs?"":"   (not running)"));
                });
            }

            // the LED sign: income / electricity / profit / temp / power
            Image led=NewImage("Led",b,TopT,0.37f,0.965f,0.535f,HexColor("#111111"),true);
            Frame("LedF",led.transform,0,0,1,1,HexColor("#333333"),5);
            string[] ledL={"INCOME / DAY","ELECTRICITY","PROFIT / DAY","TEMP","POWER"};
            UnityEngine.UI.Text[] ledV=new UnityEngine.UI.Text[5];
            for(int i=0;i<5;i++)
            {
                // Five columns of width 0.19 step by 0.198, so the last one spans 0.802 to 0.992.
                float cx=0.01f+i*0.198f;
                NewText("L"+i,led.transform,cx,DefPhotoLift,cx+0.19f,0.34f,ledL[i],1.8f,HexColor("#aaaaaa"),TextAnchor.MiddleCenter,true);
                ledV[i]=MonoText("V"+i,led.transform,cx,0.34f,cx+0.19f,0.92f,"",4.6f,tAmber,TextAnchor.MiddleCenter,true);
            }

            // the bench and the power lever
            NewRaw("Desk",b,0,0.57f,1,1,GradTex(HexColor("#4a4e55"),HexColor("#2a2d31"),false),Color.white);
            NewImage("Lip",b,0,0.57f,1,0.582f,HexColor("#6a6e75"),false);
            UnityEngine.UI.Text on=MonoText("On",b,0.045f,ScrW,0.135f,0.645f,"ON",1.9f,HexColor("#7dff9a"),TextAnchor.MiddleCenter,true);
            Image track=NewImage("Track",b,0.065f,0.65f,0.115f,0.905f,HexColor("#1a1c1f"),true);
            Image stick=NewImage("Stick",track.transform,0.4f,0.30f,ScrW,0.70f,HexColor("#9a9a9a"),false);
            Image knob=NewIcon("Knob",track.transform,0.02f,0.02f,0.98f,0.34f,Gfx.Circle,HexColor("#d4303c"));
            NewIcon("Shine",knob.transform,0.18f,0.12f,0.55f,0.45f,Gfx.Circle,new Color(1,1,1,0.35f));
            MonoText("Off",b,0.045f,0.91f,0.135f,0.955f,"OFF",1.9f,HexColor("#ff7b7b"),TextAnchor.MiddleCenter,true);
            // Flips r.On and reopens the app, so the whole window is rebuilt around the new state.
            HitBtn("Lever",b,0.04f,ScrW,0.14f,0.955f,new Color(1,1,1,0.06f),()=>{ r.On=!r.On; ReopenApp(pc,r.On?"Mining started.":"Mining stopped."); });

            Text status=NewText("Status",b,0.16f,0.62f,0.52f,0.70f,"",3.4f,tGreen,TextAnchor.MiddleLeft,true);
            Text detail=MonoText("Detail",b,0.16f,0.70f,0.52f,0.80f,"",1.8f,HexColor("#cccccc"),TextAnchor.UpperLeft,false);
            Text howto=MonoText("How",b,0.16f,0.80f,0.52f,0.86f,"",1.8f,HexColor("#aaaaaa"),TextAnchor.MiddleLeft,false);

            // the front-panel lamps
            string[] lampText={"","THROTTLE (too hot)",""};
            Image[] lamp=new Image[3]; Text[] lampT=new Text[3];
            for(int i=0;i<3;i++)
            {
                // Lamp rows sit 0.075 apart, at 0.62, 0.695 and 0.77.
                float ly=0.62f+i*0.075f;
                lamp[i]=NewIcon("Lamp"+i,b,0.55f,ly+0.012f,0.575f,ly+0.058f,Gfx.Circle,HexColor("#333333"));
                lampT[i]=NewText("LampT"+i,b,0.585f,ly,0.85f,ly+0.07f,lampText[i],2.0f,HexColor("#777777"),TextAnchor.MiddleLeft,true);
            }
            CloseX(pc,b,0.87f,0.61f,0.965f,0.68f,HexColor("#c0303c"),Color.white,"X  CLOSE");

            // Assigned last, after every element it updates exists. It captures groups and the
            // Text and Image references created above.
            pc.WinRefresh=()=>
            {
                // Runs ahead of every read of r's status, temperature and throttle in this
                // closure.
                EvaluateRig(r,false);
                status.text=Lang.T("● "+StatusText(r.Status));
                status.color=StatusColor(r.Status);
                // Later assignments override this line: NoPower shows the wattage shortfall, and
                // mining with the case off explains the case problem.
                string detailLine=r.On ? "Temperature "+r.Temp.ToString("0",Inv)+" C"+(r.Throttle<0.99f?"  -  slowed down by heat":"") : "Mining is off.";
                if(r.On && r.Status==RigStatus.NoPower) detailLine="Parts need "+r.CaseLoad.ToString("0",Inv)+" W, power supply gives "+PsuWatts(r).ToString("0",Inv)+" W";
                if(r.On && r.Status==RigStatus.Mining && !r.CaseRunning) detailLine="Only the ASIC miners run: "+CaseProblem(r);
                detail.text=Lang.T(detailLine);
                howto.text=Lang.T(r.On?"pull the lever down to stop":"push the lever up to start");
                // The knob and stick anchors slide to the top of the track when on and to the
                // bottom when off.
                RectTransform kr=knob.rectTransform; kr.anchorMin=new Vector2(0.02f,r.On?0.64f:0.02f); kr.anchorMax=new Vector2(0.98f,r.On?0.98f:0.36f);
                RectTransform sr=stick.rectTransform; sr.anchorMin=new Vector2(0.4f,r.On?0.45f:0.20f); sr.anchorMax=new Vector2(ScrW,r.On?0.80f:0.55f);
                on.color=r.On?HexColor("#7dff9a"):HexColor("#557a5e");
                bool mining=r.On && r.Status==RigStatus.Mining;
                SetLamp(lamp[0],lampT[0],mining,HexColor("#3ee07a"),groups.Count+" GROUP"+(groups.Count==1?"":"S")+(mining?" ONLINE":" READY"));
                // The throttle lamp lights for any slowdown below 0.99 or during cooldown, but
                // only while the rig is on.
                bool cut=r.On && (r.Throttle<0.99f || r.Cooldown);
                SetLamp(lamp[1],lampT[1],cut,tAmber,r.Cooldown?"TOO HOT - COOLING DOWN":"THROTTLE (too hot)");
                bool dead=r.On && !r.CaseRunning;
                // Lit whenever the rig is on but the case is down or the status is not Mining. The
                // label reads NO POWER only for that status, otherwise CASE OFF.
                SetLamp(lamp[2],lampT[2],dead || (r.On && r.Status!=RigStatus.Mining),tRed,r.On && r.Status==RigStatus.NoPower?"NO POWER":"CASE OFF");
                // each monitor refreshes its own figures
                foreach(Action a in monRefresh) a();
                // LED panel: shows what the machine is doing when on, and what it intends when off
                float pot,pcost;  EvaluatePotential(r,out pot,out pcost);
                // While on, the panel shows the rig's actual figures. While off, it shows
                // EvaluatePotential's values, prefixed with "~" on income.
                bool run=r.On; float usd=run?r.UsdPerDay:pot, cost=run?r.CostPerDay:pcost;
                ledV[0].text=Lang.T((run?"":"~")+Money(usd));
                ledV[1].text=Lang.T("-"+Money(cost)); ledV[1].color=HexColor("#ff8a7a");
                ledV[2].text=Lang.T(Money(usd-cost)); ledV[2].color=usd-cost>=0?HexColor("#7dff9a"):tRed;
                // The temperature turns red at or above ThrottleTemp, amber above MeetSeeRange,
                // and green otherwise.
                ledV[3].text=Lang.T(r.Temp.ToString("0",Inv)+" C"); ledV[3].color=r.Temp>=ThrottleTemp?tRed:r.Temp>MeetSeeRange?tAmber:HexColor("#7dff9a");
                ledV[4].text=Lang.T((run?r.WallWatts:PotentialWatts(r)).ToString("0",Inv)+" W"); ledV[4].color=HexColor("#7dff9a");
            };
        }

        /// <summary>
        /// Adds the Outline only the first time a lamp is updated, then reuses it. The glow is the
        /// lamp colour at 0.35 alpha when on and tClear when off.
        /// </summary>
        static void SetLamp(Image lamp,Text label,bool on,Color c,string text)
        {
            lamp.color=on?c:HexColor("#333333");
            label.color=on?HexColor("#dddddd"):HexColor("#777777");
            label.text=Lang.T(text);
            Outline o=lamp.GetComponent<Outline>();
            if(o==null) { o=lamp.gameObject.AddComponent<Outline>(); o.effectDistance=new Vector2(3,-3); }
            o.effectColor=on?new Color(c.r,c.g,c.b,0.35f):tClear;
        }
        /// <summary>
        /// Checks run in order, so the named slot constants are tested before the slot&lt;4 range.
        /// Any slot that matches no branch gets the final colour.
        /// </summary>
        static Color TagColor(int slot)
        {
            if(slot==SlotBoard) return HexColor("#b48cff");
            if(slot==4) return HexColor("#3fd0ff");
            if(slot==8) return HexColor("#7ad9ff");
            if(slot==9 || slot==10) return HexColor("#ffd23d");
            if(slot==SlotSsd || slot==SlotHdd) return HexColor("#ff9a3c");
            if(slot<4) return HexColor("#3ee07a");
            if(slot==7) return HexColor("#ff5a5a");
            if(slot==5 || slot==6) return HexColor("#c8c8c8");
            return HexColor("#ff6ad5");
        }
    }
}
