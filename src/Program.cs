using System; using System.Drawing; using System.IO; using System.Diagnostics; using System.Windows.Forms; using System.Runtime.InteropServices; using System.Reflection; using System.Threading;

namespace EvmeVio {
  internal static class Program {
    // Declaring the process DPI-aware keeps the OS from bitmap-stretching the window on high-DPI displays.
    [DllImport("shcore.dll")] static extern int SetProcessDpiAwareness(int value);       // Win8.1+
    [DllImport("user32.dll")] static extern bool SetProcessDPIAware();                   // Vista+ fallback
    [STAThread] static void Main(){
      try { SetProcessDpiAwareness(1); } catch { try { SetProcessDPIAware(); } catch {} }   // 1 = system DPI-aware
      Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
      string preview=null, snapshot=null, updateDir=null; bool update=false, launch=true;
      // Prefixes are matched case-sensitively and a later duplicate overwrites an earlier one.
      // Only --dir values have surrounding quotes trimmed.
      foreach(var a in Environment.GetCommandLineArgs()){ if(a.StartsWith("--preview=")) preview=a.Substring(10); if(a.StartsWith("--snapshot=")) snapshot=a.Substring(11); if(a=="--update") update=true; if(a.StartsWith("--dir=")) updateDir=a.Substring(6).Trim('"'); if(a=="--no-launch") launch=false; }
      if(update){ Environment.Exit(Updater.Run(updateDir, launch)); return; }   // headless update mode
      // Snapshot mode renders a page offscreen to a PNG and exits without a message loop. The
      // value must contain ':' splitting page from path; with no colon IndexOf returns -1 and
      // Substring throws.
      if(snapshot!=null){ int i=snapshot.IndexOf(':'); string pg=snapshot.Substring(0,i), path=snapshot.Substring(i+1); using(var f=new SetupForm(pg)){ f.CreateControl(); using(var bmp=new Bitmap(f.ClientSize.Width,f.ClientSize.Height)){ f.DrawToBitmap(bmp,new Rectangle(Point.Empty,f.ClientSize)); bmp.Save(path,System.Drawing.Imaging.ImageFormat.Png); } } return; }
      Application.Run(new SetupForm(preview));
    }
  }

  // ---- applies an update by running the embedded installer payload silently ----
  internal static class Updater {
    public static int Run(string dir, bool launch){
      if (string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir,"CybeZo.exe"))) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "CybeZo");   // prefer the given dir, fall back to the per-user default
      // Polls every 300 ms for up to 30 seconds; anything still running after that is killed
      // below.
      var deadline=DateTime.Now.AddSeconds(30); while(DateTime.Now<deadline && Process.GetProcessesByName("CybeZo").Length>0) Thread.Sleep(300);   // wait for the running app to close so its files can be replaced
      foreach(var p in Process.GetProcessesByName("CybeZo")){ try{ p.Kill(); p.WaitForExit(5000);}catch{} }
      string tmp=Path.Combine(Path.GetTempPath(),"CybeZoUpdate-"+Guid.NewGuid().ToString("N")); int code=1;
      try {
        Directory.CreateDirectory(tmp);
        string stubPath=Path.Combine(tmp,"CybeZo-Core.exe");
        using (var res=Assembly.GetExecutingAssembly().GetManifestResourceStream("payload")) using (var fs=File.Create(stubPath)) res.CopyTo(fs);
        bool desktop = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),"CybeZo.lnk"));   // preserve the desktop shortcut preference
        // The silent installer gets /D= last and unquoted, so dir is passed through as one
        // trailing argument even if it contains spaces.
        var psi=new ProcessStartInfo(stubPath,"/S /currentuser"+(desktop?"":" --no-desktop-shortcut")+" /D="+dir){ UseShellExecute=false, CreateNoWindow=true };
        // The installer's exit code becomes this process's exit code; any exception along the way,
        // including a missing payload resource, yields 1.
        using (var p=Process.Start(psi)) { p.WaitForExit(); code=p.ExitCode; }
      } catch { code=1; }
      for(int i=0;i<20;i++){ try{ if(Directory.Exists(tmp)) Directory.Delete(tmp,true); break;}catch{ Thread.Sleep(250);} }   // retry: CybeZo-Core.exe may still hold a file lock right after its own process exits
      // The restart happens whether or not the install succeeded, and a failed start is ignored.
      if(launch){ try{ Process.Start(new ProcessStartInfo(Path.Combine(dir,"CybeZo.exe")){UseShellExecute=true, WorkingDirectory=dir}); }catch{} }
      return code;
    }
  }

  /// <summary>
  /// Plain holder with public fields and no behaviour of its own.
  /// </summary>
  internal class Hot { public RectangleF Bounds; public string Id; public bool On; }
}
