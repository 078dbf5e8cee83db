/*
 * Tests call Updater.Run against temporary folders and drive the setup window in-process. Home
 * redirects the per-user folder by setting XDG_DATA_HOME and returns where the installed exe
 * should appear.
 */
using System; using System.Collections.Generic; using System.Diagnostics; using System.Drawing; using System.IO; using System.Reflection; using System.Windows.Forms; using EvmeVio; using Xunit;

// One class, so the tests that set XDG_DATA_HOME never run side by side.
public class SetupTests {
  static string Temp(){ var d=Path.Combine(Path.GetTempPath(),"setup-test-"+Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }
  /// <summary>
  /// The first test expects the replaced exe to match this embedded resource byte for byte.
  /// </summary>
  static byte[] Payload(){ using(var r=typeof(Updater).Assembly.GetManifestResourceStream("payload")) using(var m=new MemoryStream()){ r.CopyTo(m); return m.ToArray(); } }
  static string Home(){ var d=Temp(); Environment.SetEnvironmentVariable("XDG_DATA_HOME",d); return Path.Combine(d,"Programs","CybeZo","CybeZo.exe"); }

  [Fact] public void UpdateReplacesTheAppInTheGivenFolderAndRemovesItsTempFolder(){
    // The folder name contains a space.
    var dir=Path.Combine(Temp(),"my app"); Directory.CreateDirectory(dir); File.WriteAllText(Path.Combine(dir,"CybeZo.exe"),"old");
    Assert.Equal(0,Updater.Run(dir,false));
    Assert.Equal(Payload(),File.ReadAllBytes(Path.Combine(dir,"CybeZo.exe")));
    Assert.Empty(Directory.GetDirectories(Path.GetTempPath(),"CybeZoUpdate-*"));
  }

  [Fact] public void UpdateFallsBackToThePerUserFolderWhenTheDirHoldsNoApp(){
    // dir holds no app, so the install is expected to land at the Home path instead.
    string app=Home(), dir=Temp();
    Assert.Equal(0,Updater.Run(dir,false));
    Assert.True(File.Exists(app)); Assert.False(File.Exists(Path.Combine(dir,"CybeZo.exe")));
  }

  [Fact] public void UpdateReturnsTheInstallersCodeWhenItCannotInstall(){
    var file=Path.Combine(Temp(),"file"); File.WriteAllText(file,""); Environment.SetEnvironmentVariable("XDG_DATA_HOME",file);   // the folder would lie under a file
    Assert.NotEqual(0,Updater.Run(null,false));
  }

  [Fact] public void SnapshotWritesAPngOfTheClientSize(){
    string png=Path.Combine(Temp(),"w.png");
    // Runs the assembly as a separate mono process, then compares the image size with a SetupForm
    // built in-process.
    var p=Process.Start(new ProcessStartInfo("mono","\""+typeof(Updater).Assembly.Location+"\" --snapshot=welcome:\""+png+"\""){UseShellExecute=false}); p.WaitForExit();
    Assert.Equal(0,p.ExitCode);
    using(var f=new SetupForm(null)) using(var b=new Bitmap(png)) Assert.Equal(f.ClientSize,b.Size);
  }

  class Window : SetupForm { public Window():base(null){} public void ClickAt(Point p)=>OnMouseClick(new MouseEventArgs(MouseButtons.Left,1,p.X,p.Y,0)); }
  [Fact] public void InstallClickInstallsTheAppAndClosesTheWindow(){
    string app=Home();
    var w=new Window(); w.Show(); Application.DoEvents();
    // The private hots list is read by reflection; without the Show and DoEvents above, no paint
    // has run and Find returns null.
    var hot=((List<Hot>)typeof(SetupForm).GetField("hots",BindingFlags.NonPublic|BindingFlags.Instance).GetValue(w)).Find(h=>h.Id=="install");
    w.ClickAt(Point.Round(new PointF(hot.Bounds.X+hot.Bounds.Width/2,hot.Bounds.Y+hot.Bounds.Height/2)));
    // Pumps messages for up to 60 seconds so the BeginInvoke callback can run Close, which
    // disposes the form.
    for(var end=DateTime.Now.AddSeconds(60); !w.IsDisposed && DateTime.Now<end;) Application.DoEvents();
    Assert.True(w.IsDisposed); Assert.True(File.Exists(app));
  }
}
