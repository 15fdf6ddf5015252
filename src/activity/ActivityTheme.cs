/*
 * Serves the theme maintenance page: ProcessReq turns action strings into edits of the current
 * theme, and TplCall fills the page template from that theme and from the insert state. Edits go
 * to a working copy of the stored theme set. Save copies the current theme back into the stored
 * set and persists it. Themes with tid below 3 are read-only, so their colour boxes are not
 * clickable and their edits and deletion are refused. Adding a theme takes three steps tracked by
 * insphase: Ins, a lightness pick, then a colour pick that ends in InsFinal.
 */
using System;
using System.Text;
using System.Collections.Generic;
using draterel.data;
using draterel.util;
using draterel.http;

namespace draterel.activity {

   // insphase: 0=none, 1=light/dark, 2=color

   public class ActivityTheme : ActivityBase, IActivityob, ITplCall {

      private static readonly string TAG = "ActivityTheme";
      public const string ID  = "actheme";

      /// <summary>
      /// Menu rows from the stored theme set; every method that changes that set rebuilds this list
      /// so menu row numbers keep matching.
      /// </summary>
      private List<string>  themelist;
      private int insphase = 0;
      /// <summary>
      /// Lightness picked in insert phase 1, kept until InsFinal reads it in phase 2.
      /// </summary>
      private int instld   = 0;

      /// <summary>
      /// The constructor registers itself and loads the first theme at once, so TplCall always has
      /// a current object.
      /// </summary>
      public ActivityTheme() : base(ID, "acmaintenance", "theme") { 

         SetActivity(this);
         RePopulate();
      }

      /// <summary>
      /// Swaps in a fresh working copy, selects its first theme and cancels any insert in progress.
      /// </summary>
      public void RePopulate() {
         Tclog.D(TAG+"/RePopulate", "v");  

         ThemeSet tms = CompanySet.GetInstance().GetThemeSet().GetCopy();
         SetCurrset(tms);
         SetCurrob( tms.Fst() );
         themelist = CompanySet.GetInstance().GetThemeSet().GetMenuList();
         insphase = 0; 
      }

      /// <summary>
      /// Returns the stored counterpart of the current working-copy theme, looked up by map key;
      /// Save writes into this object.
      /// </summary>
      public override IDataob GetDbDataob() {
         return CompanySet.GetInstance().GetThemeSet().Get( GetCurrob().GetMapKey() ); }

      public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac) {
         string TAGM = TAG+"/ProcessReq";
         this.ac = ac; Tclog.D(TAGM, "ac="+ac); 
         // The base class gets the first chance at the action; anything it handles stops here.
         if (base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;
         // Cancels any insert in progress, so the insert menu disappears from the page.
         if (IsAcS())   { Tclog.D(TAGM, "s found"); 
            insphase = 0; SetResponse(httpResp, this); return true; }

         if (ac.Equals("tldclick")) {
            Theme theme = (Theme)GetCurrob();
            // Toggles between light and dark, for editable themes only.
            if (theme.GetTid() > 2) theme.SetTld( theme.IsThemeLight() ? Theme.THEME_DARK : Theme.THEME_LIGHT );
            SetResponse(httpResp, this); return true; }

         if (ac.StartsWith("box")) {
            Theme theme = (Theme)GetCurrob();
            if (theme.GetTid() > 2) { 
               string[] at = ac.Split('-');
               // For example "boxc-3-7" splits into three parts, giving x=3 and val=7; with fewer
               // than three parts both stay -1 and no setter runs.
               int x = at.Length > 2 ? Tcint.GetInt(at[1]) : -1, val = at.Length > 2 ? Tcint.GetInt(at[2]) : -1;
               // "boxc" sets a colour index, checked against X_NUM; any other "box" prefix sets a
               // lightness index, checked against Y_NUM. An x outside 0 to 5 matches no case.
               if (ac.StartsWith("boxc-")) {
                  if (val >= 0 && val < Colr.X_NUM)
                  switch(x) {
                     case 0: theme.SetTbcolor(val);  break;
                     case 1: theme.SetTtcolor1(val); break;
                     case 2: theme.SetTtcolor2(val); break;
                     case 3: theme.SetTfcolor1(val); break;
                     case 4: theme.SetTfcolor2(val); break;
                     case 5: theme.SetTacolor(val);  break;
                  }
               } else {
                  if (val >= 0 && val < Colr.Y_NUM)
                  switch(x) {
                     case 0: theme.SetTblight(val);  break;
                     case 1: theme.SetTtlight1(val); break;
                     case 2: theme.SetTtlight2(val); break;
                     case 3: theme.SetTflight1(val); break;
                     case 4: theme.SetTflight2(val); break;
                     case 5: theme.SetTalight(val);  break;
                  }
               }
            }
            SetResponse(httpResp, this); return true; }

         if (ac.StartsWith("menu-")) { 
            ThemeMenuClick(ac, themelist); SetResponse(httpResp, this); return true; }
         if (ac.StartsWith("ins-")) { 
            // Phase 1 accepts only the light or dark constant; any other value leaves the phase at
            // 1, so the lightness menu shows again.
            if (insphase==1) { 
               string[] at = ac.Split('-'); int tld = Tcint.GetInt(at[1]);
               if (tld == Theme.THEME_LIGHT || tld == Theme.THEME_DARK) { instld = tld; insphase = 2; }

            } else if (insphase==2) { 
               // Phase 2 returns to phase 0 even if the colour index is out of range, which drops
               // the insert without creating a theme.
               int mc = Tcint.GetInt(ac.Split('-')[1]); 
               if (mc >= 0 && mc < Colr.X_NUM) InsFinal(mc);
               insphase = 0; 
            }
            SetResponse(httpResp, this); return true; }

         return AcNotFound(httpResp);     
      }

      /// <summary>
      /// Answers template placeholders; the base class gets the first chance, and an unknown
      /// parameter yields an empty string.
      /// </summary>
      public string TplCall(string param) {
         Tclog.T(TAG+"/TplCall", "param="+param);
         if (TplCallBase(param, out string basereturn)) return basereturn;

         Theme theme = (Theme)GetCurrob();
         if (param.Equals("title"))         return S.Get("theme");
   
         if (param.Equals("vis-search"))    return DisplayNone();
   
         if (param.Equals("pcm-menu") )     return GetThemeMenu(themelist);
   
         if (param.Equals("ins-menu") ) { 
            // With an insphase other than 0, 1 or 2 this block returns nothing and the call ends
            // in the final empty string.
            if (insphase==0) return "";
            if (insphase==1) return GetInsPhase1Menu();
            if (insphase==2) return GetInsPhase2Menu(); }

         // Save, cancel and delete buttons and the name field are shown only for themes with tid 3
         // or more.
         if (param.Equals("vis-bbsave") || param.Equals("vis-bbcancel") || param.Equals("vis-bbdel") ) {
            if (theme.GetTid() >= 3) return "";
            return DisplayNone(); }
         if (param.Equals("vis-tnamedis") ) {
            if (theme.GetTid() >= 3) return "";
            return "disabled"; }

         // The normal menu and edit boxes are hidden while an insert is in progress, leaving only
         // the insert menu.
         if (param.Equals("vis-menu") || param.Equals("vis-bbox") 
         || param.Equals("vis-dbox") ) {
            if (insphase > 0) return DisplayNone();
            return ""; }

         if (param.Equals("tid"))      return theme.GetTid().ToString();
         if (param.Equals("tname"))    return theme.GetTname();
         if (param.Equals("tldcol"))   return theme.IsThemeLight() ? "white" : "black";
         // A check mark means this theme is the one in use in the settings.
         if (param.Equals("inusevalue"))   
            return CompanySet.GetInstance().GetSettings().GetStid() != theme.GetTid() 
               ? "-" : "&#10003;";                              
         // Each pair of placeholders draws one slot from 0 to 5, in the same slot order as the box
         // action switches: first its colour row, then the lightness row of its chosen colour.
         if (param.Equals("bc")) return GenColorBoxes (0, theme.GetTbcolor());           
         if (param.Equals("bl")) return GenLightBoxes (0, theme.GetTbcolor(),  theme.GetTblight());
         if (param.Equals("t1")) return GenColorBoxes (1, theme.GetTtcolor1());           
         if (param.Equals("l1")) return GenLightBoxes (1, theme.GetTtcolor1(), theme.GetTtlight1());
         if (param.Equals("t2")) return GenColorBoxes (2, theme.GetTtcolor2());           
         if (param.Equals("l2")) return GenLightBoxes (2, theme.GetTtcolor2(), theme.GetTtlight2());
         if (param.Equals("1c")) return GenColorBoxes (3, theme.GetTfcolor1());           
         if (param.Equals("1l")) return GenLightBoxes (3, theme.GetTfcolor1(), theme.GetTflight1());
         if (param.Equals("2c")) return GenColorBoxes (4, theme.GetTfcolor2());           
         if (param.Equals("2l")) return GenLightBoxes (4, theme.GetTfcolor2(), theme.GetTflight2());
         if (param.Equals("ac")) return GenColorBoxes (5, theme.GetTacolor());           
         if (param.Equals("al")) return GenLightBoxes (5, theme.GetTacolor(),  theme.GetTalight());
         return ""; 
      }

      private string GenColorBoxes(int x, int check) {
         StringBuilder sb = new StringBuilder();
         // Each colour swatch uses column 5 of Colr.ct, so all swatches show the same lightness
         // step.
         for (int i = 0; i < Colr.X_NUM; i++)
            sb.Append(GetBox("boxc", x, i, Colr.ct[i, 5], check==i));
         return sb.ToString();
      }

      private string GenLightBoxes(int x, int colorix, int check) {
         StringBuilder sb = new StringBuilder();
         // Row colorix of Colr.ct holds the lightness steps of one colour.
         for (int i = 0; i < Colr.Y_NUM; i++)
            sb.Append(GetBox("boxl", x, i, Colr.ct[colorix, i], check==i));
         return sb.ToString();
      }

      /// <summary>
      /// The onclick sends "boxc-x-y" or "boxl-x-y" back to ProcessReq, only for editable themes;
      /// the chosen box shows an X.
      /// </summary>
      private string GetBox(string box, int x, int y, string col, bool check) {
         Theme theme = (Theme)GetCurrob();
         StringBuilder sb = new StringBuilder();
         sb.Append("<div class=\"cf\"")
         .Append("style=\"background-color:"+col+";") 
         .Append(y==Colr.X_BLACK ? "color:white;" : "").Append("\"")
         .Append(theme.GetTid() < 3 ? "" 
            : "onclick=\"sbmnc('"+box+"-"+x+"-"+y+"');\"")
         .Append(">")
         .Append(check ? "X" : "&nbsp;")
         .Append("</div>");
         return sb.ToString();
      }

      public string GetThemeMenu(List<string> tlist) {
         List<PmenuListItem> pmlil = new List<PmenuListItem>();
         // The value of each item is its row position, which ThemeMenuClick uses as an index into
         // the same list.
         int ix = 0; foreach (string t in tlist) pmlil.Add(new PmenuListItem(t, (ix++).ToString()));
         PickMenu pm = new PickMenu("menu", pmlil); pm.wide = true;
         return pm.GetContent();
      }

      public void ThemeMenuClick(string ac, List<string> tlist) {
         string TAGM = TAG+"/ThemeMenuClick"; Tclog.D(TAGM, "v");
         // "menu-2" picks row 2; the text before the first space of that row is parsed as the
         // theme id.
         int mrow = Tcint.GetInt(ac.Split('-')[1]);
         string menurow = tlist[mrow];
         int tid = Tcint.GetInt(menurow.Split(' ')[0]);
         Tclog.D(TAGM, "row="+mrow+" menurow="+menurow+" tid="+tid);
         Settings settings = CompanySet.GetInstance().GetSettings();
         // Picking the theme already in use saves nothing and only reports that nothing changed.
         if (tid != settings.GetStid()) { 
            Tclog.D(TAGM, "changed");
            settings.SetStid(tid); settings.Save();
            Theme theme = (Theme)CompanySet.GetInstance().GetThemeSet().Get(Theme.GetMapKey(tid));
            PropagateThemeChange(theme);
            // Selects the chosen theme inside the working copy, not the stored object, so later
            // edits stay off the stored set until Save.
            SetCurrob( GetCurrset().Get(theme.GetMapKey()) ); 
            themelist = CompanySet.GetInstance().GetThemeSet().GetMenuList();
         } else { Tclog.D(TAGM, "nc"); AddInfo("#nomodif"); 
         }
      }

      private void PropagateThemeChange(Theme theme) {
         Tclog.D(TAG+"/PropagateThemeChange", "v");
         // Refreshes the settings activity, sets the new colours, then reparses the templates so
         // pages use them.
         ActivityManager.GetActivity("acsettings").RePopulate();
         Colr.SetTheme(theme);
         ActivityManager.tplManager.Reparse();
      }

      private string GetInsPhase1Menu() { Tclog.D(TAG+"/GetInsPhase1Menu", "v");
         List<PmenuListItem> pmlil = new List<PmenuListItem>();
         pmlil.Add(new PmenuListItem( S.Get("light"), "0"));
         pmlil.Add(new PmenuListItem( S.Get("dark"), "1"));                           
         PickMenu pm = new PickMenu("ins", pmlil);
         pm.hidden = false; pm.title = S.GetMessage("#choose", "#lightness", ":"); pm.wide = true;
         return pm.GetContent();
      }

      private string GetInsPhase2Menu() { Tclog.D(TAG+"/GetInsPhase2Menu", "v");
         List<PmenuListItem> pmlil = new List<PmenuListItem>();
         // Index 0 and the last index are left out of the colour pick, though ProcessReq accepts
         // the whole range from 0 to X_NUM-1.
         for (int x = 1; x < Colr.X_NUM-1; x++) {
            pmlil.Add(new PmenuListItem( "&nbsp;", x.ToString(), "background-color: "+Colr.ct[x, 5] )); }
         PickMenu pm = new PickMenu("ins", pmlil);
         pm.hidden = false; pm.title = S.GetMessage("#choose", "#color", ":"); pm.wide = true;
         return pm.GetContent();
      }

      public override bool Save(HttpReq httpReq, HttpResp httpResp) { Tclog.D(TAG+"/Save", "v");
         Theme theme = (Theme)GetCurrob();
         theme.SetTname( httpReq.GetFieldValue("tname") );
         // Stored data changes only if Basesave returns true; the page response is sent either
         // way.
         if (Basesave(httpReq, httpResp)) { 
            ((Theme)GetDbDataob()).SetFrom(theme);
            CompanySet.GetInstance().GetThemeSet().Save();
            // Only the theme in use changes the colours on screen.
            if (theme.GetTid() == CompanySet.GetInstance().GetSettings().GetStid()) PropagateThemeChange(theme);
            themelist = CompanySet.GetInstance().GetThemeSet().GetMenuList();
            AddInfo(S.GetSaved()); }
         SetResponse(httpResp, this); return true;
      }

      public override bool Del(HttpReq httpReq, HttpResp httpResp) { Tclog.D(TAG+"/Del", "v");
         Theme theme = (Theme)GetCurrob();
         Settings settings = CompanySet.GetInstance().GetSettings();
         // Deletion is refused for the built-in themes 1 and 2 and for the theme in use.
         if (theme.GetTid() < 3 || settings.GetStid()==theme.GetTid())
            AddError("#delete", "#illegal", ": 1, 2");
         else {
            ThemeSet themeSet = CompanySet.GetInstance().GetThemeSet();
            themeSet.Del(theme.GetMapKey()); themeSet.Save();
            SetCurrset(themeSet.GetCopy());
            // After the delete, a fresh working copy is taken and Fwd on the deleted key picks the
            // next current theme.
            SetCurrob( GetCurrset().Fwd(theme.GetMapKey()) );
            themelist = CompanySet.GetInstance().GetThemeSet().GetMenuList();
         }
         SetResponse(httpResp, this); return true;
      }

      public override bool Ins(HttpReq httpReq, HttpResp httpResp) { Tclog.D(TAG+"/Ins", "v");
         insphase = 1;
         SetResponse(httpResp, this); return true;
      }

      private void InsFinal(int maincolor) { Tclog.D(TAG+"/InsFinal", "v");
         ThemeSet tms = CompanySet.GetInstance().GetThemeSet();
         // The new theme starts as a copy of the current one, then gets a new id and name and a
         // fixed palette.
         Theme theme = (Theme)GetCurrob().GetCopy();
         theme.SetTid(tms.GetNextTid()); theme.SetTld(instld);
         theme.SetTname(theme.GetNextTname());
         // A light theme uses a white background with the main colour for the first title and
         // first foreground. A dark theme uses a black background with the main colour for both
         // title colours.
         if (instld==Theme.THEME_LIGHT) {
            theme.SetTbcolor(Colr.X_WHITE); theme.SetTblight(0);
            theme.SetTtcolor1(maincolor); theme.SetTtlight1(Colr.Y_NUM-1);
            theme.SetTtcolor2(Colr.X_BLACK); theme.SetTtlight2(Colr.Y_NUM-1);
            theme.SetTfcolor1(maincolor); theme.SetTflight1(2);
            theme.SetTfcolor2(Colr.X_GRAY); theme.SetTflight2(3);
            theme.SetTacolor(Colr.X_RED); theme.SetTalight(5);
         } else {
            theme.SetTbcolor(Colr.X_BLACK); theme.SetTblight(10);
            theme.SetTtcolor1(maincolor); theme.SetTtlight1(Colr.Y_NUM-6);
            theme.SetTtcolor2(maincolor); theme.SetTtlight2(Colr.Y_NUM-6);
            theme.SetTfcolor1(Colr.X_GRAY); theme.SetTflight1(6);
            theme.SetTfcolor2(Colr.X_GRAY); theme.SetTflight2(5);
            theme.SetTacolor(Colr.X_RED); theme.SetTalight(9);
         }
         tms.Insert(theme); tms.Save(); 
         // After inserting and saving, a fresh working copy is taken so the new theme becomes the
         // current object.
         ThemeSet themeset = tms.GetCopy();
         SetCurrset(themeset);
         SetCurrob(themeset.Get(theme.GetMapKey()));
         themelist = CompanySet.GetInstance().GetThemeSet().GetMenuList();
         insphase = 0; 
      }      

   }
}
