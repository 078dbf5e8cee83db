/*
 * Shows a setup window whose pages (welcome, installing, error) are painted entirely in OnPaint.
 * Each paint registers clickable rectangles in hots through Area, so a page's hit areas exist only
 * after it has been painted. Mouse moves flip each area's On flag to repaint its hover colour. A
 * click on the install area with enough free space switches to the installing page and runs
 * Updater.Run on a worker thread. BeginInvoke then brings the exit code back to the UI thread,
 * which closes the window on 0 or shows the error page with that code.
 */
using System; using System.Collections.Generic; using System.Drawing; using System.IO; using System.Threading; using System.Windows.Forms;

namespace EvmeVio {
  // ---- the setup window: every page is painted in OnPaint, and clicks act through the Hot areas drawn on it ----
  internal class SetupForm : Form {
    /// <summary>
    /// code holds the exit code from Updater.Run that the error page shows; free is read once here,
    /// so space freed later is not seen.
    /// </summary>
    string page; int code; readonly long free; float s;   // s scales layout by the display's DPI
    readonly string folder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "CybeZo");   // the per-user folder Updater falls back to
    readonly List<Hot> hots=new List<Hot>();
    public SetupForm(string page){
      Text="CybeZo Setup "+Build.Version; FormBorderStyle=FormBorderStyle.FixedSingle; MaximizeBox=false; DoubleBuffered=true; BackColor=Color.White;
      free=new DriveInfo(Path.GetPathRoot(folder)).AvailableFreeSpace;   // the space check: free space on the install folder's drive
      // Any other page value, null included, opens the welcome page; at 144 DPI s is 1.5, giving a
      // 780x450 client area.
      using(var g=CreateGraphics()) s=g.DpiX/96; ClientSize=new Size((int)(520*s),(int)(300*s)); ShowPage(page=="installing"||page=="error"?page:"welcome");
    }
    /// <summary>
    /// Clearing hots leaves no hit areas until the next OnPaint registers them, so a click before
    /// that repaint does nothing.
    /// </summary>
    void ShowPage(string p){ page=p; hots.Clear(); Invalidate(); }
    /// <summary>
    /// For example, 5242880 bytes gives "5.0 MB".
    /// </summary>
    static string MB(long b)=>(b/1048576.0).ToString("N1")+" MB";
    /// <summary>
    /// Reusing the Hot with the same Id keeps its On hover state across repaints; only its bounds
    /// are refreshed.
    /// </summary>
    Hot Area(string id, RectangleF r){ var h=hots.Find(x=>x.Id==id); if(h==null) hots.Add(h=new Hot{Id=id}); h.Bounds=r; return h; }
    protected override void OnPaint(PaintEventArgs e){
      base.OnPaint(e); var g=e.Graphics; g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias; float w=ClientSize.Width, h=ClientSize.Height;
      using(var big=new Font(FontFamily.GenericSansSerif,24*s,FontStyle.Bold,GraphicsUnit.Pixel)) using(var f=new Font(FontFamily.GenericSansSerif,14*s,GraphicsUnit.Pixel)){
        g.FillRectangle(Brushes.SteelBlue,0,0,w,64*s); g.DrawString("CybeZo",big,Brushes.White,16*s,16*s);
        string text;
        if(page=="welcome"){
          text="Version "+Build.Version+"\nInstall folder: "+folder+"\nSpace needed: "+MB(Build.AppBytes)+"\nFree space: "+MB(free)+(free<Build.AppBytes?"\nThere is not enough space on this drive to install CybeZo.":"");
          var b=Area("install",new RectangleF(w-136*s,h-56*s,120*s,40*s)); g.FillRectangle(free<Build.AppBytes?Brushes.Gray:b.On?Brushes.RoyalBlue:Brushes.SteelBlue,b.Bounds);
          g.DrawString("Install",f,Brushes.White,b.Bounds,new StringFormat{Alignment=StringAlignment.Center,LineAlignment=StringAlignment.Center});
        } else text=page=="installing"?"Installing CybeZo into "+folder+" ...":"CybeZo could not be installed: the installer exited with code "+code+".";
        g.DrawString(text,f,Brushes.Black,new RectangleF(16*s,80*s,w-32*s,h-150*s));
      }
    }
    /// <summary>
    /// Invalidates only when containment changes, so a repaint happens on entering or leaving an
    /// area, not on every move.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e){ base.OnMouseMove(e); foreach(var h in hots) if(h.On!=h.Bounds.Contains(e.Location)){ h.On=!h.On; Invalidate(); } }
    protected override void OnMouseLeave(EventArgs e){ base.OnMouseLeave(e); foreach(var h in hots) if(h.On){ h.On=false; Invalidate(); } }
    protected override void OnMouseClick(MouseEventArgs e){
      base.OnMouseClick(e); var h=hots.Find(x=>x.Bounds.Contains(e.Location));
      // A click outside every area makes h null, so h?.Id is null and the method returns.
      if(h?.Id!="install"||free<Build.AppBytes) return;   // not enough space: Install does nothing
      ShowPage("installing");
      // code is written on the worker and read in the BeginInvoke callback on the UI thread.
      new Thread(()=>{ code=Updater.Run(folder, true); BeginInvoke((Action)(()=>{ if(code==0) Close(); else ShowPage("error"); })); }){ IsBackground=true }.Start();   // a worker keeps the window painting
    }
  }
}
