// Namespaces that the code imports and that hold no type of their own.
namespace SharedLib.Concurrency { }
namespace SharedLib.Database { }
namespace SharedLib.Messages { }
namespace SharedLib.Serialization { }
