// Namespaces that the code imports and that hold no type of their own.
namespace NetLib.Crypto { }
