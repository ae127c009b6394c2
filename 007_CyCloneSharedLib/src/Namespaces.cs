// Namespaces that CyClone imports and that hold no type of their own.
namespace CoreLib.Collections { }
namespace CoreLib.ComponentModel { }
namespace SharedLib.Udp.Extensions { }
namespace TransformLib.Cloning { }
namespace TransformLib.Serialization { }
namespace Win32API.Headers.Errhandlingapi { }
namespace Win32API.Headers.Fileapi { }
namespace Win32API.Headers.Ioapiset { }
namespace Win32API.Headers.Productinfo.Flags.Winnt { }
namespace Win32API.Headers.Winbase.Enumerations { }
namespace Win32API.Headers.Winbase.Flags.Structures { }
namespace Win32API.Headers.Winerror.Flags { }
namespace Win32API.Headers.Winnt { }
namespace Win32API.Headers.WinNT.Enumerations.Desiredaccess { }
