/*
 * When constructed, the form reads the machine's manufacturer through WMI and continues only if it
 * contains a fixed string. It then extracts the embedded .msu package that matches the process
 * bitness into the local application data folder, runs it, waits for it to exit and deletes the
 * file. The processRunning flag is true while the package runs, and WndProc polls it so that close
 * and end-session messages wait for the installer. All of this happens inside the constructor, so
 * it does not return until the install finishes or is skipped.
 */
namespace MSUInstall;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using MSUInstall.Properties;

public partial class Form1 : Form
{
  public const int WM_QUERYENDSESSION = 17;
  public const int WM_DESTROY = 2;
  public const int WM_ENDSESSION = 22;
  public const int WM_QUIT = 18;
  public Form1()
  {
    this.InitializeComponent();
    this.processRunning = false;
    try
    {
      // Any exception below, including one from the launch, lands in the catch, which only clears
      // the flag.
      if (!this.DellComputer())
        return;
      string msuFile = this.getMSUFile();
      // An empty path means the embedded resource for this bitness could not be opened.
      if (msuFile == "")
        return;
      Process process = new Process();
      process.StartInfo.FileName = msuFile;
      process.StartInfo.Arguments = "";
      process.StartInfo.CreateNoWindow = false;
      process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
      process.Start();
      this.processRunning = true;
      // The loop polls every 200 ms, and the flag stays true for that whole span so that WndProc
      // keeps waiting.
      while (!process.HasExited)
        Thread.Sleep(200);
      File.Delete(msuFile);
      this.processRunning = false;
    }
    catch
    {
      this.processRunning = false;
    }
  }

  [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
  protected override void WndProc(ref Message m)
  {
    switch (m.Msg)
    {
      // After waiting, the process exits,
      // so base.WndProc never sees these.
      case WM_DESTROY:
      case WM_QUIT:
      case WM_ENDSESSION:
        while (this.processRunning)
          Thread.Sleep(200);
        m.Result = (nint) 0;
        Environment.Exit(0);
        break;
      // Blocking here until the package exits holds off shutdown or
      // logoff, and a result of 1 then lets it proceed.
      case WM_QUERYENDSESSION:
        while (this.processRunning)
          Thread.Sleep(200);
        m.Result = (nint) 1;
        break;
    }
    base.WndProc(ref m);
  }

  private bool DellComputer()
  {
    string manufacturer = "";
    try
    {
      // If several instances come back, the last one's manufacturer wins.
      ManagementObjectCollection instances = new ManagementClass("\\root\\cimv2:Win32_ComputerSystem").GetInstances(new EnumerationOptions()
      {
        EnumerateDeep = true
      });
      foreach (ManagementObject manageObj in instances)
        manufacturer = (string) manageObj.Properties["Manufacturer"].Value;
    }
    catch
    {
    }
    // A WMI failure leaves the string empty, so this returns false; the match ignores case and may
    // occur anywhere in the string.
    return manufacturer.ToUpper().IndexOf("DELL") > -1;
  }

  private bool isWow64Process()
  {
    bool Wow64Process = false;
    // If the call fails, the process is treated as not WOW64, which selects the x86 package.
    if (Win32API.IsWow64Process(Process.GetCurrentProcess().Handle, ref Wow64Process))
      return Wow64Process;
    return false;
  }

  private string getMSUFile()
  {
    System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
    string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    // Only a 32-bit process on 64-bit Windows reports WOW64 and selects the x64 package.
    string name = this.isWow64Process() ? "Windows6.0-KB942567-x64.msu" : "Windows6.0-KB942567-x86.msu";
    BinaryReader binaryReader;
    try
    {
      // A missing resource yields a null stream, which makes the BinaryReader constructor throw,
      // and the catch returns an empty path.
      binaryReader = new BinaryReader(executingAssembly.GetManifestResourceStream("MSUInstall." + name));
    }
    catch
    {
      return "";
    }
    // FileMode.Create overwrites any copy left from an earlier run.
    FileStream output = new FileStream(folderPath + "\\" + name, FileMode.Create);
    BinaryWriter binaryWriter = new BinaryWriter(output);
    binaryReader.BaseStream.Position = 0L;
    byte[] buffer;
    do
    {
      // A short read ends the loop, so a 2500-byte resource is copied as 1000, 1000 and 500 bytes.
      buffer = binaryReader.ReadBytes(1000);
      binaryWriter.Write(buffer);
    }
    while (buffer.Length == 1000);
    binaryReader.Close();
    output.Close();
    binaryWriter.Close();
    return folderPath + "\\" + name;
  }

  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    this.components = new System.ComponentModel.Container();
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.Text = "Form1";
  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
  protected override void Dispose(bool disposing)
  {
    if (disposing && (this.components != null))
    {
      this.components.Dispose();
    }
    base.Dispose(disposing);
  }
  private System.ComponentModel.IContainer components;

  /// <summary>
  /// The constructor writes this flag and WndProc polls it.
  /// </summary>
  private bool processRunning;

  private class Win32API
  {
    [DllImport("Kernel32.dll", EntryPoint = "IsWow64Process", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern bool IsWow64Process(nint Handle, ref bool Wow64Process);
  }
}
