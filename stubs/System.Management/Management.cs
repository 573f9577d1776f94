// Stand-in for Windows' System.Management (WMI) where there is no Windows: it serves only
// \root\cimv2:Win32_ComputerSystem, whose Manufacturer it reads from the machine's DMI table,
// sys_vendor in /sys/class/dmi/id or in the folder that the environment variable DMI_ID names.
namespace System.Management;
using System.Collections.Generic;
using System.IO;

public class EnumerationOptions
{
  public bool EnumerateDeep { get; set; }
}

public class PropertyData
{
  public object Value { get; set; }
}

public class ManagementObject
{
  public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
}

public class ManagementObjectCollection : List<ManagementObject>
{
}

public class ManagementClass
{
  private readonly string path;

  public ManagementClass(string path)
  {
    this.path = path;
  }

  public ManagementObjectCollection GetInstances(EnumerationOptions options)
  {
    if (this.path != "\\root\\cimv2:Win32_ComputerSystem")
      throw new NotSupportedException(this.path);
    string folder = Environment.GetEnvironmentVariable("DMI_ID") ?? "/sys/class/dmi/id";
    ManagementObject computer = new ManagementObject();
    computer.Properties["Manufacturer"] = new PropertyData { Value = File.ReadAllText(Path.Combine(folder, "sys_vendor")).Trim() };
    return new ManagementObjectCollection { computer };
  }
}
