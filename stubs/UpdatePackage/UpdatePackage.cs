// Stand-in for the Windows update packages (Windows6.0-KB942567-*.msu), which cannot be had or run
// here: when run, it appends its own file name to installed.log in its folder.
using System.IO;
using System.Reflection;

static class UpdatePackage
{
  static void Main()
  {
    string self = Assembly.GetEntryAssembly().Location;
    File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "installed.log"), Path.GetFileName(self) + "\n");
  }
}
