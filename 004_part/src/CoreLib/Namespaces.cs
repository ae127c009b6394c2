// Namespaces that the code imports and that hold no type of their own.
namespace CoreLib.Application { }
namespace CoreLib.Common { }
namespace CoreLib.Logging { }
namespace CoreLib.Security.Utility { }
namespace CoreLib.Serialization { }
namespace CoreLib.Service { }
namespace CoreLib.Tasks { }
namespace CoreLib.Xml { }
