// Stand-in for the two outside programs: run with /S it is the installer CybeZo-Core.exe
// (/S /currentuser [--no-desktop-shortcut] /D=FOLDER), which puts a copy of itself into FOLDER as
// CybeZo.exe; run without /S it is that installed app CybeZo.exe, which only says it started.
using System; using System.IO; using System.Linq;

static class Stub {
  static int Main(string[] args){
    string self=typeof(Stub).Assembly.Location;
    if(!args.Contains("/S")){ Console.WriteLine("CybeZo started in "+Path.GetDirectoryName(self)); return 0; }
    string dir=string.Join(" ",args.SkipWhile(a=>!a.StartsWith("/D="))); if(dir=="") return 2;   // /D= is last and unquoted: the folder is the rest
    try { dir=dir.Substring(3); Directory.CreateDirectory(dir); File.Copy(self,Path.Combine(dir,"CybeZo.exe"),true);
      if(!args.Contains("--no-desktop-shortcut")){ string desk=Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); Directory.CreateDirectory(desk); File.WriteAllText(Path.Combine(desk,"CybeZo.lnk"),Path.Combine(dir,"CybeZo.exe")); }
    } catch(Exception e){ Console.Error.WriteLine(e.Message); return 3; }
    return 0;
  }
}
