namespace MSUInstall.Tests;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

public class Form1Tests
{
  private readonly string dmi = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
  private readonly string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

  // Starts the program's form on a computer whose DMI table names the manufacturer (none: no sys_vendor).
  private Form1 Start(string manufacturer)
  {
    if (manufacturer != null)
      File.WriteAllText(Path.Combine(this.dmi, "sys_vendor"), manufacturer + "\n");
    Environment.SetEnvironmentVariable("DMI_ID", this.dmi);
    Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.data);
    return new Form1();
  }

  [Fact]
  public void InstallsThePackageOnADellAndDeletesIt()
  {
    this.Start("Dell Inc.").Dispose();
    Assert.Equal("Windows6.0-KB942567-x86.msu\n", File.ReadAllText(Path.Combine(this.data, "installed.log")));
    Assert.Empty(Directory.GetFiles(this.data, "*.msu"));
  }

  [Theory]
  [InlineData("LENOVO")]
  [InlineData(null)]
  public void InstallsNothingElsewhere(string manufacturer)
  {
    this.Start(manufacturer).Dispose();
    Assert.Empty(Directory.GetFiles(this.data));
  }

  [Fact]
  public void SessionEndGoesOnOnceThePackageHasRun()
  {
    Form1 form = this.Start("Dell Inc."); // not disposed: its WM_DESTROY would end the test host
    object[] message = { Message.Create(form.Handle, Form1.WM_QUERYENDSESSION, IntPtr.Zero, IntPtr.Zero) };
    MethodInfo wndProc = typeof(Form1).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
    // A timed wait, so that a session end held after the package has run fails instead of hanging.
#pragma warning disable xUnit1031
    Assert.True(Task.Run(() => wndProc.Invoke(form, message)).Wait(10000));
  }
}
